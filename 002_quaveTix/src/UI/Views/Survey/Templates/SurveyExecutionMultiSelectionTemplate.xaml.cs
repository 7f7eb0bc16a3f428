using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Survey.Templates
{
    [XamlFilePath("UI/Views/Survey/Templates/SurveyExecutionMultiSelectionTemplate.xaml")]
    public partial class SurveyExecutionMultiSelectionTemplate
    {
        public SurveyExecutionMultiSelectionTemplate()
        {
            // Builds the frame, answer label and check mark declared in XAML.
            InitializeComponent();
        }
    }
}
