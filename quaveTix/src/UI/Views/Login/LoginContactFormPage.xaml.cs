/*
 * Code-behind for a Xamarin.Forms page that builds its XAML-defined layout, then sets a localized
 * title.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginContactFormPage : ContentPage
    {
        public LoginContactFormPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so it replaces any Title the XAML sets.
            Title = LocalizationPortableLib.Localize.GetString("common_label_contact");
        }
    }
}
