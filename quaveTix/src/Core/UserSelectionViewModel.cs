/*
 * Backs a person picker. It chooses whether the whole user pool can be searched from a selection
 * filter, and it builds the choosable type labels (internal employees, roles, external employees)
 * from flags. It shows up to five most-searched entries while the search text is blank, and it
 * runs an async role or user query once three or more characters are typed.
 * SetupUserConfigurationSettings and SetupUserTypes set areAllUsersEnabled, roleModule and
 * TypeLabel, which LoadUsers and SearchForUsers read to pick their query. If SetupUserTypes has
 * not run, TypeLabel is null and users, not roles, are queried. Several property setters write
 * other properties, so one assignment can raise notifications for several bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.iOS.Models.Users;
using quaveTix.Models;
using quaveTix.UI;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.CustomViews;
using Xamarin.Forms;

namespace quaveTix.Core
{
    public class UserSelectionViewModel : BaseViewModel
    {
        /// <summary>
        /// Created in the constructor; every list query and every selection-count update goes
        /// through this instance.
        /// </summary>
        private UserManager userManager;
        private Layout<View> parent;

        private bool isDeselectionButtonVisible;
        private bool isMostSearchedUsersVisible;
        private bool isHintVisible;
        private string searchText;
        /// <summary>
        /// Passed to the user queries. It stays false until SetupUserConfigurationSettings runs,
        /// and the Restricted filter also sets it to false.
        /// </summary>
        private bool areAllUsersEnabled;
        private bool isTypeSelectionEnabled;
        private string typeLabel;
        private double currentButtonMargin;
        /// <summary>
        /// None from the constructor. It is written again only for the MeasureRiskAssessment filter
        /// and is passed to every role query.
        /// </summary>
        private RRole.Module roleModule;
        private IList<RUsers> listItems;
        /// <summary>
        /// Upper bound on how many most-searched entries LoadUsers requests.
        /// </summary>
        private readonly int maxShownMostSearchedUsers = 5;
        /// <summary>
        /// Becomes CurrentButtonMargin only while the deselection button is visible and type
        /// selection is enabled; otherwise the margin is 0.
        /// </summary>
        private readonly double buttonMargin = 5;
        private bool isInfoTextVisible;
        private string infoText;
        private Xamarin.Forms.Color infoTextColor = Xamarin.Forms.Color.Black;

        public object Sender { get; set; }

        public UserManager.UserType UserType { get; set; }
        public List<string> TypeLabels { get; set; }

        public UserSelectionViewModel(Layout<View> parent)
        {
            this.parent = parent;
            userManager = new UserManager();
            roleModule = RRole.Module.None;
        }

        /// <summary>
        /// Starts from true and narrows per filter; filters with no case keep true. If a setting
        /// lookup throws, the exception is only logged, and the flag keeps the value from before
        /// the failed assignment (true).
        /// </summary>
        public void SetupUserConfigurationSettings(UserSelectionContentView.SelectionFilter selectionFilter)
        {
            areAllUsersEnabled = true;

            try
            {
                switch (selectionFilter)
                {
                    case UserSelectionContentView.SelectionFilter.Restricted:
                        areAllUsersEnabled = false;
                        break;
                    case UserSelectionContentView.SelectionFilter.AccidentAdditionalUser:
                        areAllUsersEnabled = UserManager.GetUserSetting(UserManager.UserSetting.AccidentInfoAllEmployee);
                        break;
                    case UserSelectionContentView.SelectionFilter.AccidentFirstAider:
                        areAllUsersEnabled = UserManager.GetUserSetting(UserManager.UserSetting.AccidentFirstAiderAllEmployee);
                        break;
                    case UserSelectionContentView.SelectionFilter.AccidentQuickEntry:
                            // True unless both own-hierarchy settings are on. For example, search
                            // setting true and tree setting false gives !true || !false = true.
                            areAllUsersEnabled = !UserManager.GetUserSetting(UserManager.UserSetting.AccidentQuickEntryUserTreeOwnHierarchySearch) ||
                                                 !UserManager.GetUserSetting(UserManager.UserSetting.AccidentQuickEntryUserTreeOwnHierarchy);
                        break;
                    case UserSelectionContentView.SelectionFilter.AccidentWitness:
                        areAllUsersEnabled = UserManager.GetUserSetting(UserManager.UserSetting.AccidentWitnessAllEmployee);
                        break;
                    case UserSelectionContentView.SelectionFilter.Measure:
                    case UserSelectionContentView.SelectionFilter.MeasureRiskAssessment:
                        // Same rule as the quick-entry case. Both Measure filters share it, and
                        // only the risk-assessment variant also changes roleModule.
                        areAllUsersEnabled = !UserManager.GetUserSetting(UserManager.UserSetting.MeasureUserTreeSelectionUserOwn) ||
                                             !UserManager.GetUserSetting(UserManager.UserSetting.MeasureUserSelectionUserOwn);

                        if (selectionFilter == UserSelectionContentView.SelectionFilter.MeasureRiskAssessment)
                        {
                            roleModule = RRole.Module.RiskAssessment;
                        }
                        break;

                }
            }
            catch (Exception e)
            {
                Logger.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Clears a kept TypeLabel whose type is no longer allowed, then adds labels in a fixed
        /// order: internal, roles, external. The first label added fills TypeLabel only if it is
        /// blank. For example, flags Role|External with TypeLabel already set to external employees
        /// keeps that label, and TypeLabels becomes [roles, external employees].
        /// </summary>
        public void SetupUserTypes(UserManager.UserType userType)
        {
            UserType = userType;
            TypeLabels = new List<string>();

            // && binds tighter than ||, so each half pairs one missing flag with its own label. A
            // kept internal-employees label is never cleared here.
            if (!userType.HasFlag(UserManager.UserType.Role) && TypeLabel == LabelRoles ||
                !userType.HasFlag(UserManager.UserType.External) && TypeLabel == LabelExternalEmployees)
            {
                TypeLabel = string.Empty;
            }

            if (userType.HasFlag(UserManager.UserType.Internal))
            {
                TypeLabels.Add(LabelInternalEmployees);
                if (string.IsNullOrWhiteSpace(TypeLabel))
                {
                    TypeLabel = LabelInternalEmployees;
                }
            }

            if (userType.HasFlag(UserManager.UserType.Role))
            {
                TypeLabels.Add(LabelRoles);
                if (string.IsNullOrWhiteSpace(TypeLabel))
                {
                    TypeLabel = LabelRoles;
                }
            }

            if (userType.HasFlag(UserManager.UserType.External))
            {
                TypeLabels.Add(LabelExternalEmployees);
                if (string.IsNullOrWhiteSpace(TypeLabel))
                {
                    TypeLabel = LabelExternalEmployees;
                }
            }

            // The type picker is offered only when there is more than one label; the setter also
            // recomputes the button margin.
            IsTypeSelectionEnabled = TypeLabels.Count > 1;
        }

        /// <summary>
        /// Outside terminal mode, fetches up to maxShownMostSearchedUsers roles or users depending
        /// on TypeLabel; in terminal mode the list is empty. Afterwards the info text shows when
        /// the list is empty and is reset to the search prompt.
        /// </summary>
        public void LoadUsers()
        {
            if (GlobalSettings.Instance.IsNotTerminalModeOn)
            {
                ListItems = TypeLabel == LabelRoles ? userManager.GetMostSearchedRoles(maxShownMostSearchedUsers, roleModule).ToList() : userManager.GetMostSearchedUsers(maxShownMostSearchedUsers, areAllUsersEnabled).ToList();
            }
            else
            {
                ListItems = new List<RUsers>();
            }

            // Setting this to false makes its setter force IsInfoTextVisible to true, so the next
            // line recomputes that flag from the list.
            IsMostSearchedUsersVisible = ListItems.Any();
            IsInfoTextVisible = !AreEntriesAvailable;
            InfoText = EnterSearchText;
        }

        /// <summary>
        /// Counts selections only outside terminal mode, matching LoadUsers, which loads no
        /// most-searched list in terminal mode.
        /// </summary>
        public void RegisterMostSearchedUser(RUsers user)
        {
            if (GlobalSettings.Instance.IsNotTerminalModeOn)
            {
                userManager.UpdateUserSelectionCount(user);
            }
        }

        /// <summary>
        /// Stores the text for the IsInfoTextVisible setter, then branches. Non-blank text of three
        /// or more characters queries asynchronously. One or two characters clear the list. Null or
        /// blank text reloads the most-searched list. A query requested while IsBusy is true is
        /// dropped, not queued.
        /// </summary>
        public async Task SearchForUsers(string searchText)
        {
            this.searchText = searchText;
            if (!string.IsNullOrWhiteSpace(searchText) && searchText.Length > 2)
            {
                if (!IsBusy)
                {
                    try
                    {
                        // The flag changes are posted to the main thread and not awaited, so the
                        // query below can start before IsBusy reads true.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            IsBusy = true;
                            IsInfoTextVisible = false;
                            IsMostSearchedUsersVisible = false;
                        });

                        await Task.Delay(100);
                        var users = TypeLabel == LabelRoles ? 
                            await userManager.FindRolesAsync(searchText, roleModule) : 
                                await userManager.FindUsersAsync(searchText, areAllUsersEnabled);

                        // Results are applied on the main thread, and a null result becomes an
                        // empty list. Whichever branch runs, IsBusy ends up false before the
                        // info-text flag is recomputed.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                ListItems = users ?? new List<RUsers>();
                            }
                            catch (Realms.Exceptions.RealmException)
                            {
                                IsBusy = false;
                            }
                            catch (Exception)
                            {
                                IsBusy = false;
                            }

                            IsBusy = false;
                            // With IsBusy already false and three or more characters, the
                            // IsInfoTextVisible setter picks NoEntriesFound when the list is
                            // empty.
                            IsInfoTextVisible = !AreEntriesAvailable;
                        });
                    }
                    catch (Exception e)
                    {
                        Logger.WriteLine("--> SearchForUsers " + e);

                        // Show the current search list as still valid
                        Device.BeginInvokeOnMainThread(() => { IsBusy = false; });
                    }
                }
            }
            else if (!string.IsNullOrWhiteSpace(searchText) && searchText.Length < 3)
            {
                // For example, "ab" empties the list, and the IsInfoTextVisible setter keeps the
                // search prompt because the text is shorter than three characters.
                ListItems = new List<RUsers>();
                IsInfoTextVisible = true;
            }
            else
            {
                LoadUsers();
            }
        }

        /// <summary>
        /// AreEntriesAvailable is derived from this list, so its change is raised here as well.
        /// </summary>
        public IList<RUsers> ListItems
        {
            get => listItems;
            set
            {
                listItems = value;
                RaisePropertyChanged(nameof(ListItems));
                RaisePropertyChanged(nameof(AreEntriesAvailable));
            }
        }

        /// <summary>
        /// The margin is recomputed here and in the IsTypeSelectionEnabled setter, so the order in
        /// which the two flags are set does not matter.
        /// </summary>
        public bool IsDeselectionButtonVisible
        {
            get { return isDeselectionButtonVisible; }
            set
            {
                isDeselectionButtonVisible = value;
                CurrentButtonMargin = isDeselectionButtonVisible && isTypeSelectionEnabled ? buttonMargin : 0;
                RaisePropertyChanged(nameof(IsDeselectionButtonVisible));
            }
        }

        /// <summary>
        /// Hiding the most-searched list also shows the info text; showing the list leaves the info
        /// text flag unchanged.
        /// </summary>
        public bool IsMostSearchedUsersVisible
        {
            get => isMostSearchedUsersVisible;
            set
            {
                isMostSearchedUsersVisible = value;
                if (!isMostSearchedUsersVisible)
                {
                    IsInfoTextVisible = true;
                }
                RaisePropertyChanged(nameof(IsMostSearchedUsersVisible));
            }
        }

        public bool IsHintVisible
        {
            get => isHintVisible;
            set
            {
                isHintVisible = value;
                RaisePropertyChanged(nameof(IsHintVisible));
            }
        }

        public bool IsTypeSelectionEnabled
        {
            get => isTypeSelectionEnabled;
            set
            {
                isTypeSelectionEnabled = value;
                CurrentButtonMargin = isDeselectionButtonVisible && isTypeSelectionEnabled ? buttonMargin : 0;
                RaisePropertyChanged(nameof(IsTypeSelectionEnabled));
            }
        }

        public bool AreEntriesAvailable => ListItems != null && ListItems.Any();

        /// <summary>
        /// InfoText is updated whether the text is being shown or hidden. With three or more
        /// characters and a list that is busy or non-empty, InfoText keeps its current value.
        /// </summary>
        public bool IsInfoTextVisible
        {
            get => isInfoTextVisible;
            set
            {
                isInfoTextVisible = value;
                RaisePropertyChanged(nameof(IsInfoTextVisible));

                // Reads the field written only by SearchForUsers, so before any search it is null
                // and the prompt is shown.
                if (string.IsNullOrWhiteSpace(searchText) || searchText.Length < 3)
                {
                    InfoText = EnterSearchText;
                }
                else if (ListItems != null && !ListItems.Any() && !IsBusy)
                {
                    InfoText = NoEntriesFound;
                }
            }
        }

        public Color InfoTextColor
        {
            get => infoTextColor;
            set
            {
                infoTextColor = value;
                RaisePropertyChanged(nameof(InfoTextColor));
            }
        }

        public string TypeLabel
        {
            get => typeLabel;
            set
            {
                typeLabel = value;
                RaisePropertyChanged(nameof(TypeLabel));
            }
        }

        public double CurrentButtonMargin
        {
            get => currentButtonMargin;
            set
            {
                currentButtonMargin = value;
                RaisePropertyChanged(nameof(CurrentButtonMargin));
            }
        }

        /// <summary>
        /// Each getter calls Localize.GetString on every read; the strings are not cached.
        /// </summary>
        public string Title => Localize.GetString("common_label_select_person");
        public string Cancel => Localize.GetString("Cancel");
        public string MostSearchedUsers => Localize.GetString("search_bar_most_wanted_users");
        public string Deselect => Localize.GetString("common_label_deselect");

        public string InfoText
        {
            get => infoText;
            set
            {
                infoText = value;
                RaisePropertyChanged(nameof(InfoText));
            }
        }

        public string NoEntriesFound => Localize.GetString("inspection_overview_no_items_found_hint");
        public string EnterSearchText => Localize.GetString("common_label_please_enter_search_text");
        public string SearchingInfo => Localize.GetString("common_label_searching");

        public string LabelInternalEmployees => Localize.GetString("common_label_internal_employees");
        public string LabelRoles => Localize.GetString("common_label_roles");
        public string LabelExternalEmployees => Localize.GetString("common_label_external_employees");
        public string LabelType => Localize.GetString("common_label_type");
    }
}
