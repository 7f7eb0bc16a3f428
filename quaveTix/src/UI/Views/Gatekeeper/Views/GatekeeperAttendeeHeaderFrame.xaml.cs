/*
 * Code-behind for a Xamarin.Forms Frame whose layout is built from its XAML markup at
 * construction.
 */
using quaveTix.Helper;
using quaveTix.UI.Views.CustomViews;
using Xamarin.Forms;

namespace quaveTix.UI.Views.Gatekeeper.Views
{
    public partial class GatekeeperAttendeeHeaderFrame : Frame
    {
        public GatekeeperAttendeeHeaderFrame()
        {
            // Until this call runs, none of the XAML-defined children exist.
            InitializeComponent();
        }
    }
}
