/*
 * An overlay view that creates its own view model and uses it as its binding context. It can
 * optionally recolor its root grid from a hex string. Its row span can be set to cover several
 * rows of a parent Grid.
 */
using quaveTix.UI.ViewModel;
using Xamarin.Forms;

namespace quaveTix.UI.Views.CustomViews
{
    public partial class InfoOverlayView : ContentView
    {
        public InfoOverlayViewModel ViewModel { get; }

        public InfoOverlayView() 
        {
            InitializeComponent();

            ViewModel = new InfoOverlayViewModel();
            BindingContext = ViewModel;
        }

        public InfoOverlayView(string hexBgColor)
        {
            InitializeComponent();

            ViewModel = new InfoOverlayViewModel();
            BindingContext = ViewModel;

            // With null, the background defined in the XAML stays.
            if (hexBgColor != null)
            {
              this.grid_rootOverlay.BackgroundColor = Color.FromHex(hexBgColor);
            }
        }

        public void SetRowSpan(int rowSpan)
        {

            // Sets the attached Grid.RowSpan, which only has an effect while this view sits in a
            // Grid.
            this.SetValue(Grid.RowSpanProperty, rowSpan);
        }
    }
}
