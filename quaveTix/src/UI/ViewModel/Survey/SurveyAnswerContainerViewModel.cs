/*
 * Wraps a list of survey answers for binding; the list passed in is stored as given, not copied.
 */
using quaveTix.Models.survey;
using System.Collections.Generic;

namespace quaveTix.UI.ViewModel.Survey {
    public class SurveyAnswerContainerViewModel {
        public IList<RSurveyAnswer> Answers { get; }

        public SurveyAnswerContainerViewModel(IList<RSurveyAnswer> answers) {
            Answers = answers;
        }
    }
}
