/*
 * Code-behind for a Xamarin.Forms Frame whose content comes entirely from its compiled XAML
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace quaveTix.UI.Views.RiskAssessment.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiskAssessmentWorkplaceFileInfoFrame : Frame
    {
        public RiskAssessmentWorkplaceFileInfoFrame()
        {
            // Builds the XAML-defined children; without this call the frame stays empty.
            InitializeComponent();

        }
    }
}
