using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Testpages
{
    /// <summary>
    /// A test page for showing how a button displays different texts
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ButtonTestPage : ContentPage
    {
        public ButtonTestPage()
        {
            // Builds the XAML grid overlay and both buttons; without it the page is empty.
            InitializeComponent();
        }
    }
}
