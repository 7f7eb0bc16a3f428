/*
 * Defines a Xamarin.Forms list cell whose visual content comes from its paired XAML.
 */
namespace quaveTix.UI.Views.Survey.Templates {
    public partial class SurveyExecutionDropdownTemplate : global::Xamarin.Forms.ViewCell {
        public SurveyExecutionDropdownTemplate() {
            this.InitializeComponent();
        }
    }
}
