/*
 * Code-behind whose constructor builds the template's view from its paired XAML markup.
 */
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Survey.Templates
{
    public partial class SurveyExecutionMultiSelectionTemplate
    {
        public SurveyExecutionMultiSelectionTemplate()
        {
            // Named XAML elements stay unset until this call runs.
            InitializeComponent();
        }
    }
}
