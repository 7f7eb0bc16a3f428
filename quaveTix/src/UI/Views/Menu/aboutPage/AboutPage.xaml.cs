using quaveTix.Core;
using quaveTix.UI.ViewModel;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Menu.aboutPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        /// <summary>
        /// Static, so every instance shares one count of consumed back presses.
        /// </summary>
        private static int _androidHardwareBackClickCounter;

        public AboutPage()
        {
            InitializeComponent();
            BindingContext = new AboutPageViewModel(HandleTap);
            Title = LocalizationPortableLib.Localize.GetString("about_page_title");

            label_website.Text = LocalizationPortableLib.Localize.GetString("about_page_website");
            label_privacyProtection.Text = LocalizationPortableLib.Localize.GetString("about_page_privacy_protection");
            label_imprint.Text = LocalizationPortableLib.Localize.GetString("about_page_imprint");
            label_legal.Text = LocalizationPortableLib.Localize.GetString("about_page_legal");

            // Read once at construction from the local clock.
            var year = DateTime.Now.Year.ToString();
            label_copyright.Text = "Copyright " + year + " valbera GmbH & Co. KG\nAll rights reserved.";
        }

        private async Task HandleTap(string source)
        {
            // Any other source does nothing.
            if (source.Equals("legal"))
            {
                await Navigation.PushAsync(new LicensePage());
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // After one consumed press, further presses fall through to the default handling.
            if (_androidHardwareBackClickCounter > 0)
            {
                return base.OnBackButtonPressed();
            }

            // If Navigation or its stack is null, count is null and the press goes to the base
            // handler below.
            var count = Navigation?.NavigationStack?.Count;
            if (count != null && count == 1)
            {
                DependencyService.Get<IMessageHelper>().DisplayToast(LocalizationPortableLib.Localize.GetString("about_page_android_hw_back_button_press_hint"), true);
                _androidHardwareBackClickCounter = _androidHardwareBackClickCounter + 1;
                // Returning true marks the press as handled, so the page stays open.
                return true;
            }

            return base.OnBackButtonPressed();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Resetting here lets the hint show again the next time the page is shown as the only
            // page.
            _androidHardwareBackClickCounter = 0;
        }
    }
}
