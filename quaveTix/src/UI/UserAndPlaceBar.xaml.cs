/*
 * Code-behind for a XAML view whose bindings resolve against the shared GlobalSettings instance.
 */
using quaveTix.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserAndPlaceBar : ContentView
    {
        public UserAndPlaceBar()
        {
            InitializeComponent();

            // Child elements built from the XAML inherit this binding context.
            BindingContext = GlobalSettings.Instance;
        }
    }
}
