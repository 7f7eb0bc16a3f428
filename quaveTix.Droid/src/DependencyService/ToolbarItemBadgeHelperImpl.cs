/*
 * Puts a badge on the native toolbar menu item that matches a Forms ToolbarItem by position. It
 * runs after a fixed delay on the main thread, and any failure to find the toolbar or item is
 * silently ignored.
 */
using System.Threading.Tasks;
using Android.App;
using AndroidX.Core.Content;
using Com.Nex3z.Notificationbadge;
using Plugin.CurrentActivity;
using quaveTix.Droid.Extensions;
using quaveTix.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace quaveTix.Droid.DependencyService
{
    public class ToolbarItemBadgeHelperImpl : IToolbarItemBadgeHelper
    {
        /// <summary>
        /// Fire-and-forget; it returns before the badge is drawn, and a null value shows as an
        /// empty badge text.
        /// </summary>
        public void SetBadgeText(Page page, ToolbarItem item, string value, Color backgroundColor, Color textColor)
        {
            Task.Run(async () =>
            {
                //wait for the page to load
                await Task.Delay(500);
                // The toolbar lookup must happen on the main thread, so the delayed work is posted
                // there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var nbf = CrossCurrentActivity.Current.Activity.FindViewById(Resource.Id.toolbar);
                    if (value == null) value = string.Empty;

                    if (nbf is Toolbar toolbar)
                    {
                        //position of the item in the toolbar menu
                        var indexOf = page.ToolbarItems.IndexOf(item);

                        // Skips the badge if the item is not on the page (-1) or the menu does not
                        // yet hold that many entries after the 500 ms wait.
                        if (indexOf > -1 && indexOf < toolbar.Menu.Size())
                        {
                            var currentItem = toolbar.Menu.GetItem(indexOf);


                            // The Forms colors are converted to Android colors before the badge is
                            // drawn on the menu item.
                            ToolbarItemBadgeDrawable.SetBadgeText(CrossCurrentActivity.Current.Activity, currentItem, value,
                                backgroundColor.ToAndroid(), textColor.ToAndroid());
                        }
                    }
                });
            });
        }
    }
}
