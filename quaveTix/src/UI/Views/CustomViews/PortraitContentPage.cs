/*
 * On Android only, each appearance asks the registered IDeviceOrientation service to lock
 * portrait; other platforms skip it.
 */
using quaveTix.Core;
using Xamarin.Forms;

namespace quaveTix.UI.Views.CustomViews
{
    public class PortraitContentPage : ContentPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.Android)
            {
                DependencyService.Get<IDeviceOrientation>().SetPortrait();
            }
        }
    }
}
