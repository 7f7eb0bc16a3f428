/*
 * Shows or hides the status bar by changing flags on MainActivity.AndroidWindow. Failures are
 * logged under TAG and never thrown to the caller.
 */
using System;
using Android.OS;
using Android.Util;
using Android.Views;
using quaveTix.Core;
using Xamarin.Forms;

namespace quaveTix.Droid.DependencyService
{
    public class StatusBarHelperImpl : IStatusBarHelper
    {
        /// <summary>
        /// The type's full name serves as the log tag.
        /// </summary>
        private static readonly string TAG = typeof(StatusBarHelperImpl).FullName;

        public void SetStatusBarVisibility(bool visible)
        {
            if (!visible) //hide statusbar
            {
                try
                {
                    // ForceNotFullscreen overrides Fullscreen, so it must be cleared for the bar
                    // to hide.
                    MainActivity.AndroidWindow.AddFlags(WindowManagerFlags.Fullscreen);
                    MainActivity.AndroidWindow.ClearFlags(WindowManagerFlags.ForceNotFullscreen);
                }
                catch (System.Exception ex)
                {
                    Log.Error(TAG, " Error while setting orientation to landscape: " + ex);
                }
            }
            else //show
            {
                try
                {
                    //https://stackoverflow.com/questions/32492966/how-to-hide-status-bar-in-android-full-screen-in-app
                    MainActivity.AndroidWindow.ClearFlags(WindowManagerFlags.Fullscreen);
                    // Showing reverses the hide: the translucent status flag is dropped, and the
                    // window is set to draw the system bar backgrounds itself.
                    MainActivity.AndroidWindow.ClearFlags(WindowManagerFlags.TranslucentStatus);
                    MainActivity.AndroidWindow.AddFlags(WindowManagerFlags.ForceNotFullscreen);
                    MainActivity.AndroidWindow.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                }
                catch (System.Exception ex)
                {
                    Log.Error(TAG, " Error while setting orientation to portrait: " + ex);
                }
            }
        }
    }
}
