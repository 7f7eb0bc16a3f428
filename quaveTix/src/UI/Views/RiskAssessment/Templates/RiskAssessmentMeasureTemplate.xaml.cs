/*
 * A ViewCell for list rows whose layout comes from its compiled XAML, loaded by the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.RiskAssessment.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiskAssessmentMeasureTemplate:ViewCell
    {
        public RiskAssessmentMeasureTemplate()
        {
            // Builds the views declared in the XAML; without this call the cell has no content.
            InitializeComponent();
        }
    }
}
