using Android.Graphics;
using Android.Views;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using quaveTix.Droid.Components;

namespace quaveTix.Droid.Helper
{
    public class ResolutionConverter
    {
        /// <summary>
        /// makes the function to convert from px to dp persistend
        /// </summary>
        /// <param name="px"></param>
        /// <returns>dp of the given px</returns>
        public static int PxToDp(int px)
        {

            // Divides by display density and truncates; 100 px at density 2.625 gives 38 dp.
            return (int)(px / CrossCurrentActivity.Current.Activity.BaseContext.Resources.DisplayMetrics.Density);
        }
    }
}
