/*
 * A Grid whose content comes from its compiled XAML, which InitializeComponent loads in the
 * constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.CustomViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OverlayGrid : Grid
    {
        public OverlayGrid()
        {
            InitializeComponent();
        }
    }
}
