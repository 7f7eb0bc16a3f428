/*
 * Loads a XAML layout, compiled at build time, in its constructor; its single override only defers
 * to the base class.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuItemTemplate : ContentView
    {
        public MainMenuItemTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            // The base call still raises BindingContextChanged, so listeners see the new context.
            base.OnBindingContextChanged();
        }
    }
}
