/*
 * Xamarin.Forms ViewCell whose constructor builds its content from the paired XAML markup.
 */
using Xamarin.Forms;

namespace quaveTix.UI.Views.Gatekeeper.Templates
{
    public partial class GatekeeperOrganisationTemplate : ViewCell
    {
        public GatekeeperOrganisationTemplate()
        {
            InitializeComponent();
        }
    }
}
