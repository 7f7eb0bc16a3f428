/*
 * Wraps one survey question for binding; replacing it later raises no change notification.
 */
namespace quaveTix.UI.ViewModel.Survey {
    using quaveTix.Models.survey;

    public class SurveyQuestionContainerViewModel {
        public RSurveyQuestion Question { get; set; }

        public SurveyQuestionContainerViewModel(RSurveyQuestion question) {
            Question = question;
        }
    }
}
