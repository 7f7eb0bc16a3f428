/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Login.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadItemView : ContentView
    {
        public DownloadItemView()
        {
            // Builds the elements declared in XAML, which are unusable before this call.
            InitializeComponent();
        }
    }
}
