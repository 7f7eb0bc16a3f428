/*
 * Supplies the texts and the bottom margin for a page that confirms a survey. The constructor
 * looks up the survey assignment by id in the local database and shows that assignment's own
 * confirmation text. It falls back to a localized default when the assignment is missing or its
 * text is blank.
 */
using System.Linq;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Models.survey;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.Survey {
    public class SurveyConfirmationPageViewModel : BaseViewModel {

        private string confirmationText;

        public Thickness BottomMargin {
            get {
                // On iOS, when DeviceInfoManager.IsIphoneX() is true, the bottom margin grows from
                // 10 to 40; every other case keeps 10 on all sides.
                if (Device.RuntimePlatform == Device.iOS && DeviceInfoManager.IsIphoneX()) {
                    return new Thickness(10, 10, 10, 40);
                }
                else return new Thickness(10, 10, 10, 10);
            }
        }

        public string ConfirmLabel {
            get { return Localize.GetString("survey_confirm"); }
        }

        public string NotConfirmLabel {
            get { return Localize.GetString("survey_no_confirm"); }
        }

        public string ConfirmationText {
            get { return confirmationText; }
            set {
                confirmationText = value;
                RaisePropertyChanged("ConfirmationText");
            }
        }

        public SurveyConfirmationPageViewModel(int surveyId) {
            var assignment = DBManager.GetInstance().All<RSurveyAssignment>().Where(arg => arg.id == surveyId).FirstOrDefault();
            // Whitespace-only text counts as missing, so "  " also selects the default.
            if (assignment != null && !string.IsNullOrWhiteSpace(assignment.confirmText)) {
                ConfirmationText = assignment.confirmText;
            } else {
                ConfirmationText = Localize.GetString("survey_confirm_label");
            }
        }
    }
}
