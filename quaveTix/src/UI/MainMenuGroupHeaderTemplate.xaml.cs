/*
 * Loads a XAML layout, compiled at build time, in its constructor, giving a reusable view with no
 * logic of its own here.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuGroupHeaderTemplate : ContentView
    {
        public MainMenuGroupHeaderTemplate()
        {
            InitializeComponent();
        }
    }
}
