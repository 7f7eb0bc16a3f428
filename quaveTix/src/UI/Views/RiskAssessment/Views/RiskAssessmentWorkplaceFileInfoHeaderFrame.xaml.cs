/*
 * Xamarin.Forms Frame whose content is declared in its paired XAML.
 */
using Xamarin.Forms;

namespace quaveTix.UI.Views.RiskAssessment.Views
{
    public partial class RiskAssessmentWorkplaceFileInfoHeaderFrame : Frame
    {
        public RiskAssessmentWorkplaceFileInfoHeaderFrame()
        {
            // Builds the XAML-declared child content.
            InitializeComponent();
        }
    }
}
