/*
 * A Xamarin.Forms frame whose visual content is built from its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Gatekeeper.Views
{
    public partial class GatekeeperAttendeeFrame : Frame
    {
        public GatekeeperAttendeeFrame()
        {
            // Builds the XAML-declared children; named elements stay null until this runs.
            this.InitializeComponent ();
        }
    }
}
