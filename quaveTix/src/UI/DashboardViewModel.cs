/*
 * Builds the grouped list behind a Xamarin.Forms dashboard page from RDashboard records stored in
 * a Realm database, and routes taps on list entries to callbacks handed in by the page. InitList
 * runs on the main thread. It rebuilds the group collections through InitGroups, fills them
 * according to CurrentMode (one group per module, or one group sorted by date), and then replaces
 * DashboardGroups so the view rebinds. Every created DashboardItem is subscribed to
 * ViewCell_ContextActionClicked, which reads the module type and the chosen action label and calls
 * the matching callback. The measure "record" action stores the selected ids in fields and shows a
 * dialog; Handle_MeasureUserDialogSelection later reads those ids, calls MeasureManager, drops the
 * finished entry from the list and the database, and invokes the refresh callback. The many
 * localized string properties exist only as binding sources for the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalizationPortableLib;
using Realms;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager.Api.Response;
using quaveTix.Manager.data;
using quaveTix.Models;
using quaveTix.Models.Measures;
using quaveTix.Models.Training;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quaveTix.UI
{
    /// <summary>
    /// View model for the dashboard page. The page supplies its navigation and refresh behaviour as
    /// constructor callbacks, so this class only decides which entries appear and which callback an
    /// action reaches.
    /// </summary>
    public class DashboardViewModel : BaseViewModel
    {
        /// <summary>
        /// One header section of the dashboard list. It holds its entries as an observable
        /// collection and carries the header look as plain properties. Preserve keeps the members
        /// from being stripped by the Xamarin linker when the type itself is kept.
        /// </summary>
        [Preserve(AllMembers = true, Conditional = true)]
        public class DashboardGroup : ObservableCollection<DashboardItem>
        {
            /// <summary>
            /// Created on first read of HeaderTapCommand and reused after that.
            /// </summary>
            private ICommand headerTapCommand;
            private GridLength firstColumnWidth;
            private LayoutOptions headerImageHorizontalOrientation;

            public event EventHandler<string> HeaderTapped;

            public ICommand HeaderTapCommand
            {
                get
                {
                    // Lazy creation means every binding that reads HeaderTapCommand gets the same
                    // Command instance.
                    if (headerTapCommand == null)
                    {
                        headerTapCommand = new Command(() =>
                        {
                            // Passes the group title as the event argument. With no subscriber the
                            // tap does nothing.
                            HeaderTapped?.Invoke(this, GroupTitle);
                        });
                    }
                    return headerTapCommand;
                }
            }
            public string GroupTitle
            {
                get;
                set;
            }
            public string GroupIcon
            {
                get;
                set;
            }
            public Color GroupColor
            {
                get;
                set;
            }
            /// <summary>
            /// White suits the coloured module headers. The overview group sets black because its
            /// background is white.
            /// </summary>
            public Color GroupHeaderTextColor { get; set; } = Color.White;
            /// <summary>
            /// Set from a double constant in InitGroups. The implicit conversion from double
            /// produces an absolute GridLength: 100 for module headers and 65 for the date header.
            /// </summary>
            public GridLength FirstColumnWidth
            {
                get => firstColumnWidth;
                set
                {
                    firstColumnWidth = value;
                }
            }
            public LayoutOptions HeaderImageHorizontalOrientation
            {
                get { return headerImageHorizontalOrientation; }
                set { headerImageHorizontalOrientation = value; }
            }
        }

        /// <summary>
        /// One dashboard row wrapping an RDashboard record, with the context actions offered for it
        /// and its display colours.
        /// </summary>
        [Preserve(AllMembers = true, Conditional = true)]
        public class DashboardItem
        {
            /// <summary>
            /// The Key carries the module type ("training", "inspection", "measure" or "survey")
            /// and the Value carries the chosen action label. The view model's handler branches on
            /// both.
            /// </summary>
            public event EventHandler<KeyValuePair<string, string>> ContextActionClicked;

            /// <summary>
            /// Same text as the view model's QueueMeasureInfo, exposed on the item so a cell
            /// template can bind to it directly.
            /// </summary>
            public string MeasureAlreadyCheckedOfflineAMessage
            {
                get
                {
                    return Localize.GetString("measure_already_checked_offline");
                }
            }

            /// <summary>
            /// Raising the event through this method makes the item the sender, which the handler
            /// needs in order to reach rDashboard.
            /// </summary>
            public void OnContextActionClicked(KeyValuePair<string, string> selectedContextActionWithModuleType)
            {
                ContextActionClicked?.Invoke(this, selectedContextActionWithModuleType);
            }

            /// <summary>
            /// Pairs of label and flag; this view model always sets the flag to false. The labels
            /// are either the literals "Start" and "Details" or localized strings. The handler
            /// compares the returned label against the same strings, so a label changed here must
            /// also change there.
            /// </summary>
            public IList<KeyValuePair<string, bool>> ContextActions { get; set; }
            public bool HasContextActions { get; set; }
            public Color TextColor { get; set; } = Color.Black;
            public string Icon { get; set; }
            public string ItemTypeText { get; set; }
            /// <summary>
            /// Copied from RDashboard.Queued when the item is built and not updated afterwards.
            /// </summary>
            public bool IsQueued { get; set; }
            /// <summary>
            /// Holds the display mode (0 or 1) that was active when the item was built, not the
            /// module type.
            /// </summary>
            public int Type { get; set; }
            public RDashboard rDashboard { get; set; }
            /// <summary>
            /// Reads the dashboard setting on every get: 2 lines normally, 5 when long description
            /// text is enabled.
            /// </summary>
            public int DescriptionLines
            {
                get
                {
                    if (!DashboardSettingsManager.Get().LongDashboardDescriptionText)
                    {
                        return 2;
                    }
                    return 5;
                }
            }

            public DashboardItem(int type)
            {
                Type = type;
            }
        }

        /// <summary>
        /// Header first-column widths: the module headers get the wider column, the date-sorted
        /// overview header the narrower one.
        /// </summary>
        private const double GRID_LENGTH_FIRST_COLUMN_MODULE_HEADER = 100;
        private const double GRID_LENGTH_FIRST_COLUMN_DATE_SORT_HEADER = 65;
        /// <summary>
        /// Values for CurrentMode. InitList also compares CurrentMode against the literals 0 and 1,
        /// which mean the same modes.
        /// </summary>
        public const int DISPLAY_MODE_MODULE_SORT = 0;
        public const int DISPLAY_MODE_DATE_SORT = 1;

        private bool isRefreshing;
        /// <summary>
        /// Page-supplied reload. Both RefreshCommand and Handle_MeasureUserDialogSelection invoke
        /// it.
        /// </summary>
        private readonly Func<Task> refreshEvent;
        private Command refreshCommand;

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                isRefreshing = value;
                RaisePropertyChanged("IsRefreshing");
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                // Created once. IsRefreshing is true while the awaited refresh runs, so a bound
                // pull-to-refresh indicator stays visible until the reload finishes.
                return refreshCommand ?? (refreshCommand = new Command(async () =>
                {
                    IsRefreshing = true;
                    await refreshEvent.Invoke();
                    IsRefreshing = false;
                }));
            }
        }

        private int currentMode;
        private bool isModuleDisplayModeOn;

        /// <summary>
        /// Changing the mode only updates these flags. The list is rebuilt in the new mode only
        /// when InitList is called again.
        /// </summary>
        public int CurrentMode
        {
            get { return currentMode; }
            set
            {
                currentMode = value;
                RaisePropertyChanged("CurrentMode");
                // Keeps IsModuleDisplayModeOn derived from the mode: true only for
                // DISPLAY_MODE_MODULE_SORT.
                IsModuleDisplayModeOn = currentMode == DISPLAY_MODE_MODULE_SORT;
            }
        }

        public bool IsModuleDisplayModeOn
        {
            get { return isModuleDisplayModeOn; }
            set
            {
                isModuleDisplayModeOn = value;
                RaisePropertyChanged("IsModuleDisplayModeOn");
            }
        }

        /// <summary>
        /// White text on Android, black on every other platform.
        /// </summary>
        public Color SegmentedControlTextColor
        {
            get
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    return Color.White;
                }
                else
                {
                    return Color.Black;
                }
            }
        }

        /// <summary>
        /// A one-character string holding the check mark U+2713.
        /// </summary>
        public String UnicodeCheckmark
        {
            get
            {
                return "" + '\u2713';
            }
        }

        /// <summary>
        /// This property and the label properties below call Localize.GetString on every read.
        /// Their text follows the current language only when a binding reads them again.
        /// </summary>
        public String BusyMessage
        {
            get
            {
                return Localize.GetString("common_message_loading_data");
            }
        }

        public String SegmentedControlModule
        {
            get
            {
                return Localize.GetString("dashboard_segment_control_option_module");
            }
        }

        public String SegementedControlChronologic
        {
            get
            {
                return Localize.GetString("dashboard_segment_control_option_chronologic");
            }
        }

        public String InspectionObjects
        {
            get
            {
                return Localize.GetString("auth_page_dl_indicator_inspection_object");
            }
        }

        public String Info
        {
            get
            {
                return Localize.GetString("common_label_info");
            }
        }

        public String QueueInspectionInfo
        {
            get
            {
                return Localize.GetString("inspection_already_in_queue");
            }
        }

        /// <summary>
        /// Same localization key as DashboardItem.MeasureAlreadyCheckedOfflineAMessage.
        /// </summary>
        public String QueueMeasureInfo
        {
            get
            {
                return Localize.GetString("measure_already_checked_offline");
            }
        }

        public String NothingToDo
        {
            get
            {
                return Localize.GetString("dashboard_nothing_to_do_hint");
            }
        }

        public String ErrorWhileLoadingData
        {
            get
            {
                return Localize.GetString("common_label_error_while_loading_data");
            }
        }

        public String NotConnectedToInternet
        {
            get
            {
                return Localize.GetString("not_connected_to_internet");
            }
        }

        public String LabelError
        {
            get
            {
                return Localize.GetString("Error");
            }
        }

        public String LabelPlace
        {
            get
            {
                return Localize.GetString("common_label_place");
            }
        }

        public String LabelInvalidQRCode
        {
            get
            {
                return Localize.GetString("invalid_qr_code");
            }
        }

        public String LabelOk
        {
            get
            {
                return Localize.GetString("Ok");
            }
        }

        public String LabelFindBeacons
        {
            get
            {
                return Localize.GetString("beacon_handling_find_beacons");
            }
        }

        public String LabelScanQRCode
        {
            get
            {
                return Localize.GetString("login_btn_scan_qr_code");
            }
        }

        public String LabelYes
        {
            get
            {
                return Localize.GetString("Yes");
            }
        }

        public String LabelNo
        {
            get
            {
                return Localize.GetString("No");
            }
        }

        public String LabelShowDetails
        {
            get
            {
                return Localize.GetString("common_label_show_details");
            }
        }

        public String LabelShowOptions
        {
            get
            {
                return Localize.GetString("common_label_show_options");
            }
        }

        public String LabelInspectionObjectFound
        {
            get
            {
                return Localize.GetString("common_label_inspection_object_found");
            }
        }

        public String LabelPlaceFound
        {
            get
            {
                return Localize.GetString("common_label_place_found");
            }
        }

        public String LabelInstructionErrorOrNoPermission
        {
            get
            {
                return Localize.GetString("instruction_error_or_no_permission");
            }
        }

        public String LabelNoRelationFound
        {
            get
            {
                return Localize.GetString("common_message_no_relation_found");
            }
        }

        public String LabelSelectPlace
        {
            get
            {
                return Localize.GetString("common_select_place");
            }
        }

        public String LabelSelect
        {
            get
            {
                return Localize.GetString("Select");
            }
        }

        public String LabelResetPlace
        {
            get
            {
                return Localize.GetString("place_selection_delete_place_binding");
            }
        }

        public String LabelCancel
        {
            get
            {
                return Localize.GetString("Cancel");
            }
        }

        public String LabelInspectionObjectNotFound
        {
            get
            {
                return Localize.GetString("beacon_overlay_inspection_link_not_found");
            }
        }

        /// <summary>
        /// The iOS busy indicator is drawn as a large outlined white box. Other platforms get a
        /// transparent, smaller indicator; see the next two properties.
        /// </summary>
        public Color ActivityIndicatorOutlineColor
        {
            get
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    return Colors.SAM_CDC;
                }
                else
                {
                    return Color.Transparent;
                }
            }
        }

        public Color ActivityIndicatorBackgroundColor
        {
            get
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    return Color.White;
                }
                else
                {
                    return Color.Transparent;
                }
            }
        }

        public double ActivityIndicatorSize
        {
            get
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    return 100;
                }
                else
                {
                    return 40;
                }
            }
        }

        /// <summary>
        /// Replaced with a new collection on every InitList call instead of being modified in
        /// place. The setter's change notification makes the list view rebind.
        /// </summary>
        private ObservableCollection<DashboardGroup> dashboardGroups;

        public ObservableCollection<DashboardGroup> DashboardGroups
        {
            get => dashboardGroups;
            set
            {
                dashboardGroups = value;
                RaisePropertyChanged("DashboardGroups");
            }
        }

        /// <summary>
        /// The five groups InitList fills. InitGroups recreates them whenever InitList receives at
        /// least one id.
        /// </summary>
        private DashboardGroup dateSortGroup;
        private DashboardGroup inspectionGroup;
        private DashboardGroup trainingGroup;
        private DashboardGroup measureGroup;
        private DashboardGroup surveyGroup;
        private readonly LayoutOptions gridHeaderImageStart = LayoutOptions.Start;
        private readonly LayoutOptions gridHeaderImageCenter = LayoutOptions.Center;
        /// <summary>
        /// Callbacks from the constructor. ViewCell_ContextActionClicked, MenuClicked and
        /// OpenQuickStartMenu invoke them with ?. so a null callback is skipped.
        /// </summary>
        private readonly Func<string, Task> measureDetailsClicked;
        private readonly Func<string, string, bool, Task> instructionClicked;
        private readonly Func<string, Task> instructionCommentClicked;
        private readonly Func<string, Task> inspectionClicked;
        private readonly Func<int, string, Task> startSurveyClicked;
        private readonly Action quickStartMenuClicked;
        private readonly Action menuClickedAction;

        private bool isPlaceMenuOpen;

        public bool IsPlaceMenuOpen
        {
            get
            {
                return isPlaceMenuOpen;
            }
            set
            {
                isPlaceMenuOpen = value;
                RaisePropertyChanged("IsPlaceMenuOpen");
            }
        }

        /// <summary>
        /// Public field with no change notification; it is neither read nor set in this class.
        /// </summary>
        public bool CurrentlyScanningQRCode;
        private bool isSearchingBeacons;
        private int amountOfScannedBeacons;
        private bool isMenuVisible;
        /// <summary>
        /// Shared state between the context-action handler and Handle_MeasureUserDialogSelection.
        /// They are set before the dialog opens and read when it closes. A second measure selection
        /// before then overwrites them.
        /// </summary>
        private string tmpCurrentlySelectedMeasureObjectId;
        private string tmpCurrentlySelectedMeasureId;

        /// <summary>
        /// Raises a change for the label as well, because AmountOfScannedBeaconsLabel is computed
        /// from this value.
        /// </summary>
        public int AmountOfScannedBeacons
        {
            get => amountOfScannedBeacons;
            set
            {
                amountOfScannedBeacons = value;
                RaisePropertyChanged("AmountOfScannedBeacons");
                RaisePropertyChanged("AmountOfScannedBeaconsLabel");
            }
        }

        public string AmountOfScannedBeaconsLabel
        {
            get
            {
                // Example: with 3 beacons the result is the localized "found beacon" text followed
                // by ": 3".
                return $"{Localize.GetString("beacon_handling_found_beacon")}: {AmountOfScannedBeacons}";
            }
        }

        public string SearchingBeaconsLabel
        {
            get
            {
                return Localize.GetString("beacon_handling_search_beacons_info_bar");
            }
        }

        public bool IsSearchingBeacons
        {
            get => isSearchingBeacons;
            set
            {
                isSearchingBeacons = value;
                RaisePropertyChanged("IsSearchingBeacons");
            }
        }

        public bool IsMenuVisible
        {
            get => isMenuVisible;
            set
            {
                isMenuVisible = value;
                RaisePropertyChanged("IsMenuVisible");
            }
        }

        /// <summary>
        /// Stores the page callbacks. Setting CurrentMode to module sort also sets
        /// IsModuleDisplayModeOn to true before any list is built.
        /// </summary>
        public DashboardViewModel(Func<Task> refreshEvent,
            Func<int, string, Task> startSurveyCallback,
            Action quickStartClickedCallback,
            Func<string, Task> showMeasureDetails,
            Func<string, string, bool, Task> instructionClickedCallback,
            Func<string, Task> instructionCommentCallback,
            Func<string, Task> inspectionClickedCallback,
            Action menuClickedCallback)
        {
            this.refreshEvent = refreshEvent;
            startSurveyClicked = startSurveyCallback;
            quickStartMenuClicked = quickStartClickedCallback;
            measureDetailsClicked = showMeasureDetails;
            instructionClicked = instructionClickedCallback;
            instructionCommentClicked = instructionCommentCallback;
            inspectionClicked = inspectionClickedCallback;
            menuClickedAction = menuClickedCallback;
            CurrentMode = DISPLAY_MODE_MODULE_SORT;
        }

        /// <summary>
        /// For each of the five groups, this detaches the handler from every old item before
        /// clearing. A discarded item then no longer holds a delegate into this view model and
        /// cannot route actions here. A new group with its header styling is then created, so all
        /// five fields are non-null when it returns.
        /// </summary>
        private void InitGroups()
        {
            if (dateSortGroup != null)
            {
                foreach (DashboardItem item in dateSortGroup)
                {
                    item.ContextActionClicked -= ViewCell_ContextActionClicked;
                }
                dateSortGroup.Clear();
                dateSortGroup = null;
            }

            // The overview group used in date mode: white background with black header text, the
            // narrow first column and a centred header image.
            dateSortGroup = new DashboardGroup()
            {
                GroupTitle = Localize.GetString("common_label_overview"),
                GroupIcon = "ic_access_time_black_24dp",
                GroupColor = Color.White,
                GroupHeaderTextColor = Color.Black,
                FirstColumnWidth = GRID_LENGTH_FIRST_COLUMN_DATE_SORT_HEADER,
                HeaderImageHorizontalOrientation = gridHeaderImageCenter
            };

            if (inspectionGroup != null)
            {
                foreach (DashboardItem item in inspectionGroup)
                {
                    item.ContextActionClicked -= ViewCell_ContextActionClicked;
                }
                inspectionGroup.Clear();
                inspectionGroup = null;
            }
            // Module groups share the wide first column and a start-aligned header image; each
            // uses its module colour.
            inspectionGroup = new DashboardGroup()
            {
                GroupTitle = Localize.GetString("dashboard_headline_inspection"),
                GroupIcon = "ic_modul_pruefbuch",
                GroupColor = Colors.ModuleInspection,
                FirstColumnWidth = GRID_LENGTH_FIRST_COLUMN_MODULE_HEADER,
                HeaderImageHorizontalOrientation = gridHeaderImageStart
            };

            if (trainingGroup != null)
            {
                foreach (DashboardItem item in trainingGroup)
                {
                    item.ContextActionClicked -= ViewCell_ContextActionClicked;
                }
                trainingGroup.Clear();
                trainingGroup = null;
            }
            trainingGroup = new DashboardGroup()
            {
                GroupTitle = Localize.GetString("dashboard_headline_training"),
                GroupIcon = "ic_sam_menue",
                GroupColor = Colors.ModuleTraining,
                FirstColumnWidth = GRID_LENGTH_FIRST_COLUMN_MODULE_HEADER,
                HeaderImageHorizontalOrientation = gridHeaderImageStart
            };

            if (measureGroup != null)
            {
                foreach (DashboardItem item in measureGroup)
                {
                    item.ContextActionClicked -= ViewCell_ContextActionClicked;
                }
                measureGroup.Clear();
                measureGroup = null;
            }
            measureGroup = new DashboardGroup()
            {
                GroupTitle = Localize.GetString("dashboard_headline_measure"),
                GroupIcon = "ic_modul_massnahmenv",
                GroupColor = Colors.ModuleMeasures,
                FirstColumnWidth = GRID_LENGTH_FIRST_COLUMN_MODULE_HEADER,
                HeaderImageHorizontalOrientation = gridHeaderImageStart
            };

            if (surveyGroup != null)
            {
                foreach (DashboardItem item in surveyGroup)
                {
                    item.ContextActionClicked -= ViewCell_ContextActionClicked;
                }
                surveyGroup.Clear();
                surveyGroup = null;
            }
            surveyGroup = new DashboardGroup()
            {
                GroupTitle = Localize.GetString("dashboard_headline_survey"),
                GroupIcon = "ic_modul_umfrage",
                GroupColor = Colors.ModuleSurvey,
                FirstColumnWidth = GRID_LENGTH_FIRST_COLUMN_MODULE_HEADER,
                HeaderImageHorizontalOrientation = gridHeaderImageStart
            };
        }

        /// <summary>
        /// Everything runs on the main thread because it replaces bound collections and reads Realm
        /// objects for display. onComplete is awaited at the end with false in both branches.
        /// </summary>
        public async Task InitList(IList<string> dashboardItemsObjectIds, Func<bool, Task> onComplete)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // A null or empty id list skips all database work and shows one empty placeholder
                // group.
                if (dashboardItemsObjectIds != null && dashboardItemsObjectIds.Any())
                {
                    ModulePage.GotRemoteData = true;
                    InitGroups();

                    Realm db = DBManager.GetInstance();

                    // Licenses count only when the stored setting is exactly "true"; a missing
                    // setting defaults to "false".
                    bool hasTrainingLicense = SettingManager.GetValue("trainingLicense", "false") == "true";
                    bool hasInspectionLicense = SettingManager.GetValue("inspectionLicense", "false") == "true";
                    bool hasUrInspectionShowRight = UserRightManager.HasRight("urInspectionShow");
                    bool hasUrEditMeasureRight = UserRightManager.HasRight("urEditMeasure");

                    // An empty or whitespace place id turns off the place filters applied to
                    // inspections and measures in module mode.
                    string placeId = GlobalSettings.Instance.CurrentPlaceId;

                    foreach (string itemId in dashboardItemsObjectIds)
                    {
                        // Lookup by primary key. Ids with no record, or whose record is no longer
                        // valid (removed from the Realm), are skipped.
                        RDashboard item = db.Find<RDashboard>(itemId);
                        if (item == null || !item.IsValid)
                        {
                            continue;
                        }

                        // Module mode: each record goes into the group for its Type. Types
                        // matching no branch are dropped.
                        if (CurrentMode == 0)
                        {
                            // Training entries appear only with the training license. "Start" is
                            // always offered. A comment action is added when the instruction
                            // config allows, and a group-start action is added when the linked
                            // RInstruction allows it.
                            if (item.Type == "training" && trainingGroup != null)
                            {
                                if (hasTrainingLicense)
                                {
                                    IList<KeyValuePair<string, bool>> contextActions = new List<KeyValuePair<string, bool>>
                                    {
                                        new KeyValuePair<string, bool>("Start", false)
                                    };
                                    if (InstructionConfigManager.Instance.UserMayWriteCommentBeforeTrainingStart())
                                    {
                                           contextActions.Add(new KeyValuePair<string, bool>(Localize.GetString("common_label_comment"), false));
                                    }

                                    RInstruction instructionModel = db.Find<RInstruction>(item.DetailsObjectId);
                                    if(instructionModel != null && instructionModel.CanPerformGroupInstruction)
                                    {
                                        contextActions.Add(new KeyValuePair<string, bool>(Localize.GetString("topic_exe_v2_action_sheet_option_start_group"), false));
                                    }

                                    // currentMode is the backing field of CurrentMode, so this is
                                    // the same value the other branches pass.
                                    DashboardItem dashboardItem = new DashboardItem(currentMode)
                                    {
                                        rDashboard = item,
                                        Icon = "",
                                        HasContextActions = true,
                                        ContextActions = contextActions,
                                        TextColor = Colors.ModuleTraining,
                                        ItemTypeText = Localize.GetString("dashboard_item_type_training"),
                                        IsQueued = item.Queued
                                    };
                                    dashboardItem.ContextActionClicked += ViewCell_ContextActionClicked;
                                    trainingGroup.Add(dashboardItem);
                                }
                            }
                            else if (item.Type == "survey" && surveyGroup != null)
                            {
                                IList<KeyValuePair<string, bool>> contextActions = new List<KeyValuePair<string, bool>>
                                {
                                    new KeyValuePair<string, bool>("Start", false)
                                };
                                DashboardItem dashboardItem = new DashboardItem(currentMode)
                                {
                                    rDashboard = item,
                                    Icon = "",
                                    HasContextActions = true,
                                    ContextActions = contextActions,
                                    TextColor = Colors.ModuleSurvey,
                                    ItemTypeText = Localize.GetString("dashboard_item_type_survey"),
                                    IsQueued = item.Queued
                                };
                                dashboardItem.ContextActionClicked += ViewCell_ContextActionClicked;
                                surveyGroup.Add(dashboardItem);
                            }
                            else if (item.Type == "inspection" && inspectionGroup != null)
                            {
                                // Inspections need both the inspection license and the
                                // urInspectionShow right.
                                if (hasInspectionLicense && hasUrInspectionShowRight)
                                {
                                    RDashboardDetailsInspection inspection = db.Find<RDashboardDetailsInspection>(item.DetailsObjectId);

                                    // An inspection whose Result is "y" is hidden. A missing
                                    // inspection record gives a null Result, which is not "y", so
                                    // the entry is shown and the place check is skipped.
                                    bool addItem = inspection?.Result != "y";
                                    if (addItem && !string.IsNullOrWhiteSpace(placeId))
                                    {
                                        RPlace place = db.All<RPlace>().FirstOrDefault(p => p.pId == placeId);
                                        if (inspection != null && place != null && inspection.Result != "y")
                                        {
                                            string placeFullPath = place.FullPath ?? string.Empty;
                                            if (placeFullPath.StartsWith("/"))
                                            {
                                                placeFullPath = placeFullPath.Substring(1);
                                            }
                                            // Prefix match on whole path segments. Example:
                                            // FullPath "/Site/Hall A" becomes "Site/Hall A".
                                            // PlaceName "Site/Hall A/Room 1" gives "Site/Hall
                                            // A/Room 1/", which starts with "Site/Hall A/", so it
                                            // is shown. "Site/Hall AB" gives "Site/Hall AB/",
                                            // which does not, so it is hidden. If the place record
                                            // is not found, addItem stays true.
                                            addItem = ((inspection.PlaceName ?? string.Empty) + "/").StartsWith(placeFullPath + "/");
                                        }
                                    }
                                    if (addItem)
                                    {
                                        IList<KeyValuePair<string, bool>> contextActions = new List<KeyValuePair<string, bool>>
                                        {
                                            new KeyValuePair<string, bool>("Details", false)
                                        };
                                        DashboardItem dashboardItem = new DashboardItem(currentMode)
                                        {
                                            rDashboard = item,
                                            Icon = "",
                                            HasContextActions = true,
                                            ContextActions = contextActions,
                                            TextColor = Colors.ModuleInspection,
                                            ItemTypeText = Localize.GetString("dashboard_item_type_inspection"),
                                            IsQueued = item.Queued
                                        };
                                        dashboardItem.ContextActionClicked += ViewCell_ContextActionClicked;
                                        inspectionGroup.Add(dashboardItem);
                                    }
                                }
                            }
                            else if (item.Type == "measure" && measureGroup != null)
                            {
                                // Measures are filtered by exact place id when a place is
                                // selected. A missing RMeasureDetail leaves the entry visible.
                                bool addItem = true;
                                if (!string.IsNullOrWhiteSpace(placeId))
                                {
                                    RMeasureDetail measure = db.Find<RMeasureDetail>(item.DetailsObjectId);
                                    if (measure != null)
                                    {
                                        addItem = measure.placeId.ToString() == placeId;
                                    }
                                }
                                if (addItem)
                                {
                                    // The record action is listed before "Details" and only when
                                    // the user has the urEditMeasure right. "Details" is always
                                    // offered.
                                    IList<KeyValuePair<string, bool>> contextActions = new List<KeyValuePair<string, bool>>();
                                    if (hasUrEditMeasureRight)
                                    {
                                        string initialRecordKey = Localize.GetString("dashboard_context_action_measure_record");
                                        contextActions.Add(new KeyValuePair<string, bool>(initialRecordKey, false));
                                    }
                                    contextActions.Add(new KeyValuePair<string, bool>("Details", false));

                                    DashboardItem dashboardItem = new DashboardItem(currentMode)
                                    {
                                        rDashboard = item,
                                        Icon = "",
                                        HasContextActions = true,
                                        ContextActions = contextActions,
                                        TextColor = Colors.ModuleMeasures,
                                        ItemTypeText = Localize.GetString("dashboard_item_type_measure"),
                                        IsQueued = item.Queued
                                    };
                                    dashboardItem.ContextActionClicked += ViewCell_ContextActionClicked;
                                    measureGroup.Add(dashboardItem);
                                }
                            }
                        }
                        else if (CurrentMode == 1 && dateSortGroup != null)
                        {
                            // In date mode the inspection Result and place checks are not applied;
                            // only the license and the right are required.
                            if (item.Type == "inspection" && hasUrInspectionShowRight && hasInspectionLicense)
                            {
                                IList<KeyValuePair<string, bool>> contextActions = new List<KeyValuePair<string, bool>>
                                {
                                    new KeyValuePair<string, bool>("Details", false)
                                };
                                DashboardItem dashboardItem = new DashboardItem(CurrentMode)
                                {
                                    rDashboard = item,
                                    Icon = "ic_modul_pruefbuch",
                                    HasContextActions = true,
                                    ContextActions = contextActions,
                                    IsQueued = item.Queued
                                };
                                dashboardItem.ContextActionClicked += ViewCell_ContextActionClicked;
                                dateSortGroup.Add(dashboardItem);
                            }
                            else if (item.Type == "survey" && surveyGroup != null)
                            {
                                IList<KeyValuePair<string, bool>> contextActions = new List<KeyValuePair<string, bool>>
                                {
                                    new KeyValuePair<string, bool>("Start", false)
                                };
                                DashboardItem dashboardItem = new DashboardItem(currentMode)
                                {
                                    rDashboard = item,
                                    Icon = "ic_modul_umfrage",
                                    HasContextActions = true,
                                    ContextActions = contextActions,
                                    IsQueued = item.Queued
                                };
                                dashboardItem.ContextActionClicked += ViewCell_ContextActionClicked;
                                dateSortGroup.Add(dashboardItem);
                            }
                            else if (item.Type == "training" && hasTrainingLicense)
                            {
                                IList<KeyValuePair<string, bool>> contextActions = new List<KeyValuePair<string, bool>>
                                {
                                    new KeyValuePair<string, bool>("Start", false)
                                };
                                if (InstructionConfigManager.Instance.UserMayWriteCommentBeforeTrainingStart())
                                {
                                    contextActions.Add(new KeyValuePair<string, bool>(Localize.GetString("common_label_comment"), false));
                                }

                                RInstruction instructionModel = db.Find<RInstruction>(item.DetailsObjectId);
                                if(instructionModel != null && instructionModel.CanPerformGroupInstruction)
                                {
                                    contextActions.Add(new KeyValuePair<string, bool>(Localize.GetString("topic_exe_v2_action_sheet_option_start_group"), false));
                                }

                                DashboardItem dashboardItem = new DashboardItem(CurrentMode)
                                {
                                    rDashboard = item,
                                    Icon = "ic_sam_menue",
                                    HasContextActions = true,
                                    ContextActions = contextActions,
                                    IsQueued = item.Queued
                                };
                                dashboardItem.ContextActionClicked += ViewCell_ContextActionClicked;
                                dateSortGroup.Add(dashboardItem);
                            }
                            else if (item.Type == "measure")
                            {
                                IList<KeyValuePair<string, bool>> contextActions = new List<KeyValuePair<string, bool>>();
                                if (hasUrEditMeasureRight)
                                {
                                    string initialRecordKey = Localize.GetString("dashboard_context_action_measure_record");
                                    contextActions.Add(new KeyValuePair<string, bool>(initialRecordKey, false));
                                }
                                contextActions.Add(new KeyValuePair<string, bool>("Details", false));

                                DashboardItem dashboardItem = new DashboardItem(CurrentMode)
                                {
                                    rDashboard = item,
                                    Icon = "actions",
                                    HasContextActions = true,
                                    ContextActions = contextActions,
                                    IsQueued = item.Queued
                                };
                                dashboardItem.ContextActionClicked += ViewCell_ContextActionClicked;
                                dateSortGroup.Add(dashboardItem);
                            }
                        }
                    }

                    // Only non-empty groups are added, in the fixed order training, survey,
                    // inspection, measure. The Contains checks run against a collection created
                    // just before, so they always pass.
                    DashboardGroups = new ObservableCollection<DashboardGroup>();
                    if (trainingGroup != null && inspectionGroup != null && measureGroup != null && dateSortGroup != null)
                    {
                        if (CurrentMode == 0)
                        {
                            if (trainingGroup.Any() && !DashboardGroups.Contains(trainingGroup))
                            {
                                DashboardGroups.Add(trainingGroup);
                            }
                            if (surveyGroup.Any() && !DashboardGroups.Contains(surveyGroup))
                            {
                                DashboardGroups.Add(surveyGroup);
                            }
                            if (inspectionGroup.Any() && !DashboardGroups.Contains(inspectionGroup))
                            {
                                DashboardGroups.Add(inspectionGroup);
                            }
                            if (measureGroup.Any() && !DashboardGroups.Contains(measureGroup))
                            {
                                // Measures are ordered by ascending rDashboard.Date. The other
                                // module groups keep the order of the incoming ids. Clearing and
                                // re-adding is how the order is applied, because
                                // ObservableCollection has no in-place sort.
                                List<DashboardItem> sortedMeasures = measureGroup.OrderBy(arg => arg.rDashboard.Date).ToList();
                                measureGroup.Clear();
                                foreach (DashboardItem item in sortedMeasures)
                                {
                                    measureGroup.Add(item);
                                }
                                DashboardGroups.Add(measureGroup);
                            }
                        }
                        else if (CurrentMode == 1 && dateSortGroup.Any())
                        {
                            // In date mode the whole overview group is ordered by ascending
                            // rDashboard.Date before it is shown.
                            List<DashboardItem> sortedItems = dateSortGroup.OrderBy(arg => arg.rDashboard.Date).ToList();
                            dateSortGroup.Clear();
                            foreach (DashboardItem item in sortedItems)
                            {
                                dateSortGroup.Add(item);
                            }
                            DashboardGroups.Add(dateSortGroup);
                        }
                    }
                }
                else
                {
                    // A placeholder group with no title, no icon and a transparent colour, so the
                    // list still has a group to bind to when there is nothing to show.
                    DashboardGroup emptyGroup = new DashboardGroup()
                    {
                        GroupTitle = "",
                        GroupIcon = "",
                        GroupColor = Color.Transparent
                    };
                    DashboardGroups = new ObservableCollection<DashboardGroup>()
                    {
                        emptyGroup
                    };
                }

                // Awaits onComplete when one was given, otherwise a completed task.
                await (onComplete?.Invoke(false) ?? Task.CompletedTask);
            });
        }

        /// <summary>
        /// Routes a cell's context action. The sender must be a DashboardItem, arg.Key is the
        /// module type and arg.Value is the chosen label, compared against the same strings used
        /// when the action list was built.
        /// </summary>
        private void ViewCell_ContextActionClicked(object sender, KeyValuePair<string, string> arg)
        {
            if (!(sender is DashboardItem item))
            {
                return;
            }
            if (arg.Key == "training")
            {
                string trainingId = item.rDashboard.Id;
                // The comment action is recognized by its localized label, the same text added to
                // the list in InitList.
                if (arg.Value.Equals(Localize.GetString("common_label_comment")))
                {
                    instructionCommentClicked?.Invoke(trainingId);
                }
                else
                {
                    // Any other training action starts the instruction. The third argument is true
                    // only for the group-start label, so "Start" passes false. The second argument
                    // is always null here.
                    instructionClicked?.Invoke(trainingId, null, arg.Value == Localize.GetString("topic_exe_v2_action_sheet_option_start_group"));

                }
                return;
            }
            if (arg.Key == "inspection")
            {
                string inspectionId = item.rDashboard.Id;
                inspectionClicked?.Invoke(inspectionId);
            }
            else if (arg.Key == "measure")
            {
                // Stored in fields because Handle_MeasureUserDialogSelection reads them after the
                // dialog closes.
                tmpCurrentlySelectedMeasureObjectId = item.rDashboard.DetailsObjectId;
                tmpCurrentlySelectedMeasureId = item.rDashboard.Id;
                if (arg.Value.Equals("Details"))
                {
                    measureDetailsClicked?.Invoke(tmpCurrentlySelectedMeasureId);
                }
                else if (arg.Value.Equals(Localize.GetString("dashboard_context_action_measure_record")))
                {
                    Realm db = DBManager.GetInstance();
                    // If the id does not parse, measureIdNumber stays 0 and the lookup searches
                    // for id 0.
                    int.TryParse(tmpCurrentlySelectedMeasureId, out int measureIdNumber);
                    RMeasureDetail measure = db.All<RMeasureDetail>().FirstOrDefault(m => m.id == measureIdNumber);
                    // Without an execution record nothing is shown and the action ends here.
                    if (measure?.execution != null)
                    {
                        // Removing before adding keeps exactly one subscription however often this
                        // path runs. The handler removes itself when a dialog is cancelled.
                        DependencyService.Get<IMessageHelper>().AlertDialogCanceled -= Handle_AlertDialogCanceled;
                        DependencyService.Get<IMessageHelper>().AlertDialogCanceled += Handle_AlertDialogCanceled;
                        // A measure with execution status "DONE" only offers recording the
                        // control. The follow-up runs only when that option is chosen, and always
                        // passes true.
                        if (measure.execution.status.Equals("DONE"))
                        {
                            DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("measure_control_status_alert_title"), Localize.GetString("measure_record_control_msg"), Localize.GetString("measure_record_control"), null, async (obj, recordControlSelected) =>
                                {
                                    if (recordControlSelected)
                                    {
                                        await Handle_MeasureUserDialogSelection(true);
                                    }
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        IsBusy = false;
                                    });
                                });
                        }
                        else
                        {
                            // Otherwise the dialog offers execution with control or execution
                            // alone. The callback's bool is passed straight through as
                            // recordExecutionAndControlSelected.
                            DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("measure_control_status_alert_title"), Localize.GetString("measure_execution_and_control_msg"), Localize.GetString("measure_record_exection_and_control"), Localize.GetString("measure_record_execution"), async (obj, recordExecutionAndControlSelected) =>
                                {
                                    await Handle_MeasureUserDialogSelection(recordExecutionAndControlSelected);
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        IsBusy = false;
                                    });
                                });
                        }
                        // Marks the page busy while the dialog is open. Both dialog callbacks and
                        // the cancel handler reset IsBusy on the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            IsBusy = true;
                        });
                    }
                }
            }
            else if (arg.Key == "survey")
            {
                // Only "Start" is handled. A survey whose Id does not parse as an int is not
                // started.
                if (arg.Value.Equals("Start"))
                {
                    string surveyId = item.rDashboard.Id;
                    string detailsObjectId = item.rDashboard.DetailsObjectId;
                    if(int.TryParse(surveyId, out int survId))
                    {
                        startSurveyClicked?.Invoke(survId, detailsObjectId);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the measure action for tmpCurrentlySelectedMeasureId and applies the outcome. A
        /// failed response shows a toast and returns without refreshing. A queued response keeps
        /// the entry and its records. A completed upload removes the entry from its group and
        /// deletes its RMeasure and RDashboard in one write transaction. A null response and every
        /// successful path end with refreshEvent.
        /// </summary>
        private async Task Handle_MeasureUserDialogSelection(bool recordExecutionAndControlSelected)
        {
            SamResponse res = await MeasureManager.Instance.HandleDashboardMeasureControlledAction(tmpCurrentlySelectedMeasureId, recordExecutionAndControlSelected, false);
            if (res != null)
            {
                if (res.Success == false)
                {
                    // Shows the server message, or a fixed fallback text when the message is empty
                    // or whitespace.
                    DependencyService.Get<IMessageHelper>().DisplayToast(string.IsNullOrWhiteSpace(res.Message) ? " request failed " : res.Message, true);
                    return;
                }
                    
                // A queued result is recognized only by comparing the message with the localized
                // "added_to_queue" text.
                if (res.Message.Equals(Localize.GetString("added_to_queue")))
                {
                    DependencyService.Get<IMessageHelper>().DisplayToast(Localize.GetString("added_to_queue"), true);
                }
                else
                {
                    DependencyService.Get<IMessageHelper>().DisplayToast(Localize.GetString("upload_success"), true);
                }

                DashboardItem removeItem = null;

                if (CurrentMode == DISPLAY_MODE_MODULE_SORT)
                {
                    if (measureGroup != null)
                    {
                        // In module mode the entry is looked up even for a queued result, so
                        // removeItem may be set. The message checks below and at the database step
                        // still keep it when queued.
                        removeItem = measureGroup.FirstOrDefault(measure => measure.rDashboard.Id == tmpCurrentlySelectedMeasureId);
                        if(removeItem != null && !res.Message.Equals(Localize.GetString("added_to_queue")))
                        {
                            measureGroup.Remove(removeItem);
                        }
                    }
                }
                else if (CurrentMode == DISPLAY_MODE_DATE_SORT)
                {
                    // In date mode the lookup happens only for a non-queued result, so removeItem
                    // stays null when queued.
                    if (dateSortGroup != null && !res.Message.Equals(Localize.GetString("added_to_queue")))
                    {
                        removeItem = dateSortGroup.FirstOrDefault(measure => measure.rDashboard.Id == tmpCurrentlySelectedMeasureId);
                        if (removeItem != null)
                        {
                            dateSortGroup.Remove(removeItem);
                        }
                    }
                }

                Realm db = DBManager.GetInstance();
                RMeasure model = db.Find<RMeasure>(tmpCurrentlySelectedMeasureObjectId);
                // Both deletions are committed together. Disposing the transaction without
                // reaching Commit would roll them back.
                using (Transaction transaction = db.BeginWrite())
                {
                    if (model != null && !res.Message.Equals(Localize.GetString("added_to_queue")))
                    {
                        db.Remove(model);
                    }

                    if (removeItem != null && !res.Message.Equals(Localize.GetString("added_to_queue")))
                    {
                        // This deletes the RDashboard the removed item points to. The item has
                        // already left its group at this point.
                        db.Remove(removeItem.rDashboard);
                    }

                    transaction.Commit();
                }
            }
            else
            {
                // Shows the key "upload_no_success" as it stands, without localizing it.
                DependencyService.Get<IMessageHelper>().DisplayToast("upload_no_success", true);
            }
            // Reloads the dashboard so the list reflects the server state after an upload, a
            // queueing or a null response.
            await refreshEvent.Invoke();
        }

        /// <summary>
        /// Runs when the user cancels the alert. It unsubscribes itself and clears the busy state
        /// on the main thread.
        /// </summary>
        private void Handle_AlertDialogCanceled(object sender, EventArgs e)
        {
            DependencyService.Get<IMessageHelper>().AlertDialogCanceled -= Handle_AlertDialogCanceled;
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
            });
        }

        /// <summary>
        /// Forwards to the page's menu callback; does nothing if none was given.
        /// </summary>
        public void MenuClicked()
        {
            menuClickedAction?.Invoke();
        }

        /// <summary>
        /// Forwards to the page's quick-start callback; does nothing if none was given.
        /// </summary>
        public void OpenQuickStartMenu()
        {
            quickStartMenuClicked?.Invoke();
        }

        private void HeaderTapped(string module)
        {
        }
    }
}
