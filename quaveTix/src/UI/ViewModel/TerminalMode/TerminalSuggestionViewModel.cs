/*
 * Backs the form for entering or editing a suggestion in terminal mode. The constructor fills the
 * form with empty category, place and estimation-type objects, loads the category list and
 * preselects a place. SetSuggestion then either loads a stored suggestion into the fields or
 * starts a new one. SaveSuggestionToDatabase writes the fields back into Suggestion and stores it.
 * Category and Place ignore null assignments, so a failed lookup keeps the previous selection. The
 * estimation switches and type lists are fetched from SuggestionManager on every access.
 */
using System;
using System.Collections.Generic;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager.data;
using quaveTix.Models.Labels;
using quaveTix.Models.suggestion;
using quaveTix.UI.Helper;

namespace quaveTix.UI.ViewModel.TerminalMode {
    public class TerminalSuggestionViewModel : BaseViewModel {
        private string shortDescription;
        private string currentState;
        private string proposalForSolution;
        private RSuggestionCategory category;
        private RPlace place;
        private string estimatedSaving;
        private RSuggestionConfigurationSavingType estimatedSavingType;
        private string estimatedCosts;
        private RSuggestionConfigurationEffortType estimatedCostsType;

        /// <summary>
        /// Place selection is offered only when terminal mode is off.
        /// </summary>
        public bool IsPlaceSelectionEnabled => GlobalSettings.Instance.IsNotTerminalModeOn;


        public RSuggestion Suggestion { get; set; }

        public IEnumerable<RSuggestionCategory> Categories { get; private set; }

        public string ShortDescription {
            get => shortDescription;
            set {
                shortDescription = value;
                RaisePropertyChanged("ShortDescription");
            }
        }

        public string CurrentState {
            get => currentState;
            set {
                currentState = value;
                RaisePropertyChanged("CurrentState");
            }
        }

        public string ProposalForSolution {
            get => proposalForSolution;
            set {
                proposalForSolution = value;
                RaisePropertyChanged("ProposalForSolution");
            }
        }

        public RSuggestionCategory Category {
            get => category;
            set {
                // Null is ignored but the notification is still raised. A lookup that returns null
                // therefore keeps the current category and only refreshes the binding.
                if (value != null) {
                    category = value;
                }

                RaisePropertyChanged("Category");
            }
        }

        public RPlace Place {
            get => place;
            set {
                // Same null rule as Category: a place that is not found leaves the earlier one in
                // place.
                if (value != null) {
                    place = value;
                }

                RaisePropertyChanged("Place");
            }
        }

        public string EstimatedSaving {
            get => estimatedSaving;
            set {
                estimatedSaving = value;
                RaisePropertyChanged("EstimatedSaving");
            }
        }

        public RSuggestionConfigurationSavingType EstimatedSavingType {
            get => estimatedSavingType;
            set {
                estimatedSavingType = value;
                RaisePropertyChanged("EstimatedSavingType");
            }
        }

        public string EstimatedCosts {
            get => estimatedCosts;
            set {
                estimatedCosts = value;
                RaisePropertyChanged("EstimatedCosts");
            }
        }

        public RSuggestionConfigurationEffortType EstimatedCostsType {
            get => estimatedCostsType;
            set {
                estimatedCostsType = value;
                RaisePropertyChanged("EstimatedCostsType");
            }
        }

        /// <summary>
        /// These switches query SuggestionManager on every read and raise no change notification.
        /// </summary>
        public bool IsEstimatedCostsEnabled =>
            SuggestionManager.Instance.IsEstimatedCostsEnabled();

        public bool IsEstimatedSavingEnabled =>
            SuggestionManager.Instance.IsCostSavingEnabled();

        /// <summary>
        /// True when either estimate is enabled; for example, costs off and saving on gives true.
        /// </summary>
        public bool IsEstimationEnabled =>
            IsEstimatedCostsEnabled || IsEstimatedSavingEnabled;

        public List<RSuggestionConfigurationSavingType> EstimatedSavingTypes =>
            SuggestionManager.Instance.GetSavingTypes();

        public List<RSuggestionConfigurationEffortType> EstimatedCostsTypes =>
            SuggestionManager.Instance.GetEffortTypes();

        public string LabelShortDescription => Localize.GetString("terminal_mode_suggestion_short_descr");
        public string LabelCurrentState => Localize.GetString("terminal_mode_suggestion_current_state");
        public string LabelProposalForSolution => Localize.GetString("terminal_mode_suggestion_proposal_for_solution");
        public string LabelCategory => Localize.GetString("inspection_detail_lbl_category");
        public string LabelPlace => Localize.GetString("checklist_details_place");
        public string LabelEstimatedCostsType => Localize.GetString("terminal_mode_suggestion_estimated_costs_type");

        public string LabelEstimatedSavingType =>
            Localize.GetString("terminal_mode_suggestion_estimated_saving_type");

        /// <summary>
        /// Both labels are set once in the constructor from the configured suggestion labels, not
        /// from localization.
        /// </summary>
        public string LabelEstimatedSaving {get;}
        public string LabelEstimatedCosts {get;}
        public string LabelInfo => Localize.GetString("common_label_info");
        public string SubmitButtonText => Localize.GetString("terminal_mode_suggestion_save_and_submit");

        public string CategoryOptionTechnical =>
            Localize.GetString("terminal_mode_suggestion_category_option_technical");

        public string CategoryOptionOrganizational =>
            Localize.GetString("terminal_mode_suggestion_category_option_organizational");

        public string LabelHeaderCommon => Localize.GetString("common_label_common");
        public string LabelHeaderEstimation => Localize.GetString("common_label_estimation");
        public string BusyMessage => Localize.GetString("common_message_please_wait");


        public TerminalSuggestionViewModel(string placeObjectId = null) {
            // The placeholder objects keep Place, Category and the estimation types non-null, so
            // saving can read their ids and names even when nothing was chosen.
            Place = new RPlace();
            Category = new RSuggestionCategory();

            // The category list is loaded once here and is not refreshed afterwards.
            Categories = new SuggestionCategoryManager().GetCategories();
            EstimatedSavingType = new RSuggestionConfigurationSavingType();
            EstimatedCostsType = new RSuggestionConfigurationEffortType();

            // The estimates start as empty strings rather than null.
            EstimatedSaving = string.Empty;
            EstimatedCosts = string.Empty;

            // SetPlace runs after the placeholder Place exists, so if no valid place is found the
            // placeholder remains.
            SetPlace(placeObjectId);

            LabelEstimatedSaving = LabelManager.Instance.GetLabel<RSuggestionLabels>("kvpFrmCostSaving");
            LabelEstimatedCosts = LabelManager.Instance.GetLabel<RSuggestionLabels>("kvpFrmEstCosts");
        }

        /// <summary>
        /// With an object id, this loads the stored suggestion into the form fields; with a blank
        /// id, it creates a new empty RSuggestion to be filled on save. Any exception is only
        /// logged and leaves the fields assigned before it unchanged. If the lookup yields null,
        /// reading its fields throws and Suggestion remains null.
        /// </summary>
        public void SetSuggestion(string objectId) {
            if (!string.IsNullOrWhiteSpace(objectId)) {
                try {
                    Suggestion = DBManager.GetInstance().Find<RSuggestion>(objectId);

                    ShortDescription = Suggestion.usTitle;
                    CurrentState = Suggestion.usActualSitu;
                    ProposalForSolution = Suggestion.usIdea;
                    // The stored category and area ids are ints and are turned into strings for
                    // the lookups.
                    Category = new SuggestionCategoryManager().GetCategoryById(Suggestion.usCategorie.ToString());
                    Place = PlaceManager.GetPlaceById(Suggestion.usAreaId.ToString());

                    EstimatedCosts = Suggestion.usEstCosts;
                    EstimatedSaving = Suggestion.usCostSaving;

                    // The cost and saving types are taken only when found, so unknown ids keep the
                    // types already set, such as the constructor's placeholders.
                    var effortType = SuggestionManager.Instance.GetEffortType(Suggestion.usEstCostOfImpl);
                    if (effortType != null) {
                        EstimatedCostsType = effortType;
                    }

                    var savingType =  SuggestionManager.Instance.GetSavingType(Suggestion.usCostSavingType);
                    if (savingType != null) {
                        EstimatedSavingType = savingType;
                    }
                } catch (Exception e) {
                    Logger.WriteLine(e.Message);
                }
            } else {
                Suggestion = new RSuggestion();
            }
        }

        /// <summary>
        /// Copies the form into Suggestion inside one Realm write and adds it with update, so an
        /// existing record with the same key is overwritten. Errors are logged and reported by
        /// returning false.
        /// SetSuggestion must have run first so Suggestion is set.
        /// </summary>
        public bool SaveSuggestionToDatabase(string state) {
            try {
                var realm = DBManager.GetInstance();
                realm.Write(() => {
                    // TryParse yields 0 when the id is null or not numeric, so an unchosen
                    // placeholder category is saved with category id 0.
                    int.TryParse(Category.kcId, out var categoryOwnerId);
                    int.TryParse(Place.pId, out var placeOwnerId);

                    // The current user's id is written on every save, also when an existing
                    // suggestion is updated.
                    Suggestion.usUsrId = new UserManager().GetUser().Id;
                    Suggestion.usStatus = state;
                    Suggestion.usTitle = ShortDescription;
                    Suggestion.usActualSitu = CurrentState;
                    Suggestion.usIdea = ProposalForSolution;
                    Suggestion.categoryName = Category.kcName;
                    Suggestion.usAreaId = placeOwnerId;
                    Suggestion.placeName = Place.pName;
                    Suggestion.usEstCostOfImpl = EstimatedCostsType.id;
                    Suggestion.usEstCosts = EstimatedCosts;
                    Suggestion.usCostSavingType = EstimatedSavingType.id;
                    Suggestion.usCostSaving = EstimatedSaving;
                    Suggestion.categoryName = Category.kcName;
                    Suggestion.usCategorie = categoryOwnerId;
                    realm.Add(Suggestion, true);
                });
                // True means the write block finished without throwing.
                return true;
            } catch (Exception e) {
                Logger.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// An explicit object id is used only if that place belongs to the kvp module's place
        /// selection and can be found. Without an id, the globally selected place is taken if it
        /// belongs to that selection. In every other case, Place keeps its current value.
        /// </summary>
        private void SetPlace(string placeObjectId) {
            var placeManager = new PlaceManager();
            if (!string.IsNullOrWhiteSpace(placeObjectId)) {
                if (placeManager.IsPlaceInModulePlaceSelection(placeObjectId,
                    PlaceManager.PlaceModule.kvp)) {
                    var selectedPlace = PlaceManager.GetPlaceByObjectId(placeObjectId);
                    if (selectedPlace != null) {
                        Place = selectedPlace;
                    }
                }
            }
            else if (placeManager.IsCurrentlySelectedPlaceInModulePlaceSelection(
                    PlaceManager.PlaceModule.kvp)) {
                Place = PlaceManager.GetPlaceByObjectId(GlobalSettings.Instance.CurrentPlaceObjectId);
            }
        }
    }
}
