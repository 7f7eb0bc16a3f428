/*
 * Drives the survey execution page: toolbar texts and sizes, the page counter, progress,
 * back-button state and the ad hoc pre-question flags. Callers set TotalPages and
 * CurrentSelectionIndex as paging proceeds. Each index change reports through OnBackButtonChange
 * whether back navigation applies, and refreshes the counter and progress bindings. The toolbar
 * commands only invoke the OnCloseSurveyClicked, OnCancelSurveyClicked or OnToolbarTitleClicked
 * actions, so nothing happens unless those are assigned. In read-only mode, taken from the
 * constructor's isThreesixtyReadonly flag, the cancel item reads Close and closes instead of
 * cancelling.
 */
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Models.survey;
using quaveTix.UI.Helper;
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.Survey {
    public class SurveyExecutionViewModel : BaseViewModel {

        private int currentSelectionIndex;
        private string toolbarTitle;
        private int totalPages;
        private bool isProgressBarVisible;

        public RSurveyDetailRoot RSurveyDetailRoot { get; set; }
        public bool IsReadonly { get; set; }

        /// <summary>
        /// True only for a survey of type "threesixty" that is flagged toBeConfirmed; false while
        /// RSurveyDetailRoot is null.
        /// </summary>
        public bool IsThreeSixtyWithConfirmation {
            get {
                var root = RSurveyDetailRoot;
                return (root != null && root.type == "threesixty" && root.toBeConfirmed);
            }
        }

        public Action<bool> OnBackButtonChange { get; set; }
        public Action OnCloseSurveyClicked { get; set; }
        public Action OnCancelSurveyClicked { get; set; }
        public Action OnToolbarTitleClicked { get; set; }

        public int CurrentSelectionIndex {
            get { return currentSelectionIndex; }
            set {
                currentSelectionIndex = value;
                // && binds tighter than ||, so back is off at index 0 when a welcome web view
                // exists, or at index 1 when it does not. Any other index turns back on.
                if (currentSelectionIndex == 0 && HasWelcomeWebView || currentSelectionIndex == 1 && !HasWelcomeWebView) {
                    OnBackButtonChange?.Invoke(false);
                } else {
                    OnBackButtonChange?.Invoke(true);
                }
                // PagesDisplayText and Progress read the index, so both are refreshed here.
                RaisePropertyChanged("PagesDisplayText");
                RaisePropertyChanged("Progress");
            }
        }

        public bool HasWelcomeWebView { get; set; }

        public string ToolbarItemCancelText {
            get { return IsReadonly ? Localize.GetString("Close") : Localize.GetString("Cancel"); }
        }

        public ICommand ToolbarItemCancelCommand { get; set; }

        public string ToolbarTitle {
            get { return toolbarTitle; }
            set {
                toolbarTitle = value;
                RaisePropertyChanged("ToolbarTitle");
            }
        }

        public ICommand ToolbarTitleClickCommand { get; set; }

        /// <summary>
        /// Height is 50 on Android, 84 when DeviceInfoManager.IsIphoneX() is true and 64 otherwise;
        /// CustomToolbarPadding follows the same three cases.
        /// </summary>
        public double CustomToolbarHeight {
            get {
                if (Device.RuntimePlatform == Device.Android) {
                    return 50;
                }
                else if (DeviceInfoManager.IsIphoneX()) {
                    return 84;
                } else {
                    return 64;
                }
            }
        }

        public Thickness CustomToolbarPadding {
            get {
                if (Device.RuntimePlatform == Device.Android) {
                    return new Thickness(10, 0, 10, 0);
                } else if (DeviceInfoManager.IsIphoneX()) {
                    return new Thickness(10, 50, 10, 10);
                } else {
                    return new Thickness(10, 30, 10, 10);
                }
            }
        }

        public int TotalPages {
            get { return totalPages; }
            set {
                totalPages = value;
                RaisePropertyChanged("Pages");
                RaisePropertyChanged("PagesDisplayText");
            }
        }

        public string PagesDisplayText {
            // Example: index 3 with 10 pages shows "3 / 10".
            get { return string.Format("{0} / {1}", currentSelectionIndex, TotalPages); }
        }

        public double Progress {
            get {
                // Example: index 3 of 12 pages gives 25. With TotalPages 0 the double division
                // yields infinity rather than an exception.
                if (currentSelectionIndex > 0) {
                    try {
                        return (double)currentSelectionIndex / (double)TotalPages * 100;
                    } catch (Exception e) {
                        Logger.WriteLine("Exception while progress calc: " + e.Message);
                        return 0;
                    }
                } else {
                    return 0;
                }
            }
        }

        public bool IsProgressBarVisible {
            get { return isProgressBarVisible; }
            set {
                isProgressBarVisible = value;
                RaisePropertyChanged("IsProgressBarVisible");
            }
        }

        public bool IsAdhocExecutionAndHasPreQuestions { get; }
        public bool IsAdhocAndHasPlacePacketRelations { get; }
        public int AdhocParentId { get; }

        public Thickness AnswerAndPreQuestionOverlayGridMargin {
            get {
                if (Device.RuntimePlatform == Device.iOS) {
                    return new Thickness(0, 40, 0, 0);
                } else {
                    return new Thickness(0, 0, 0, 0);
                }
            }
        }

        public SurveyExecutionViewModel(RSurveyDetailRoot surveyDetailRoot, int adhocParentId, bool isThreesixtyReadonly) {
            RSurveyDetailRoot = surveyDetailRoot;
            // A welcome page counts as present when the survey has a non-blank description or is
            // opened read-only. The non-short-circuit | evaluates both sides, and a null
            // surveyDetailRoot throws here.
            HasWelcomeWebView = !string.IsNullOrWhiteSpace(RSurveyDetailRoot.desc) | isThreesixtyReadonly;

            AdhocParentId = adhocParentId;
            // The ad hoc flags are computed only for a positive parent id whose ad hoc root is
            // found; otherwise both stay false.
            if (AdhocParentId > 0) {
                var adhocRoot = DBManager.GetInstance().All<RSurveyAdhocRoot>().Where(x => x.id == AdhocParentId).FirstOrDefault();
                if (adhocRoot != null) {
                    // Pre-questions apply only to an executed ad hoc survey whose root prompts for
                    // at least one of place, organisation or date.
                    IsAdhocExecutionAndHasPreQuestions = surveyDetailRoot.type == RSurveyAdhocRoot.TYPE_ADHOC_EXECUTED && (adhocRoot.promtPlace || adhocRoot.promtOrganisation || adhocRoot.promtDate);
                    // Place packet relations apply to an ad hoc survey with pre-questions whose root
                    // uses them and has at least one; the pre-questions then set the packet up.
                    IsAdhocAndHasPlacePacketRelations = IsAdhocExecutionAndHasPreQuestions && adhocRoot.usePlacePacketRelation && adhocRoot.placePacketRelation.Any();
                }
            }
            IsReadonly = isThreesixtyReadonly;
            // IsReadonly is read when the command runs, so changing it later switches between
            // close and cancel.
            ToolbarItemCancelCommand = new Command(() => {
                if (IsReadonly) {
                    OnCloseSurveyClicked?.Invoke();
                } else {
                    OnCancelSurveyClicked?.Invoke();
                }
            });

            ToolbarTitleClickCommand = new Command(() => {
                OnToolbarTitleClicked?.Invoke();
            });
        }
    }
}
