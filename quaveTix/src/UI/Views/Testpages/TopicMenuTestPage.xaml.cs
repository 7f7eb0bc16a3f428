/*
 * Code-behind for a Xamarin.Forms page whose XAML markup is compiled at build time and loaded when
 * the page is constructed.
 */
using System;

using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Testpages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopicMenuTestPage : ContentPage
    {
        public TopicMenuTestPage() {
            // Builds the controls declared in the XAML, so they are not usable before this call.
            InitializeComponent();
        }

        private void Button_OnClicked(object sender, EventArgs e) {
            
        }
    }
}
