/*
 * Dashboard page that loads the user's dashboard items and routes the user's actions to the pages
 * that handle them. Items come from the server unless they were already fetched or forced offline
 * mode is on, and are then read from the local database. The constructor reads license settings
 * into kvpLicenses before it builds the overlay menu and the quick-start list, and passes this
 * page's handlers to DashboardViewModel, whose IsBusy flag is the shared busy gate. OnAppearing
 * runs InitializePage, which enters the loading state and calls Load unless login or a QR scan is
 * in progress; Load leaves the loading state when it ends. Most actions enter the loading state,
 * navigate or show a dialog, then leave it, and OnDisappearing forces it off whenever another page
 * covers this one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SegmentedControl.FormsPlugin.Abstractions;
using ZXing;

using quaveTix.Core;
using quaveTix.Manager;
using quaveTix.Manager.Api;
using quaveTix.Models;
using quaveTix.Manager.data;
using quaveTix.Manager.data.comment;
using quaveTix.Manager.data.voting;
using quaveTix.Interfaces;
using quaveTix.Manager.data.RiskAssessment;
using quaveTix.Manager.data.survey;
using quaveTix.UI.Views;
using quaveTix.UI.Views.Attachments.AttachmentsOverviewList;
using quaveTix.UI.Views.Comment;
using quaveTix.UI.Views.CommunicationCenter;
using quaveTix.UI.Views.Cockpit;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.Gatekeeper;
using quaveTix.UI.Views.Inspection;
using quaveTix.UI.Views.Inspection.Objects;
using quaveTix.UI.Views.Measures;
using quaveTix.UI.Views.Measures.Views;
using quaveTix.UI.Views.Menu;
using quaveTix.UI.Views.RiskAssessment;
using quaveTix.UI.Views.Suggestions;
using quaveTix.UI.Views.Survey.Overview;
using quaveTix.UI.Views.Training.Overview;
using quaveTix.UI.Views.Training.v2;
using quaveTix.UI.Views.CustomViews.Lists;
using quaveTix.UI.Views.SysConfig;
using quaveTix.UI.Views.Voting;
using quaveTix.UI.SysConfig;
using Version = System.Version;
using quaveTix.Models.survey;
using quaveTix.UI.Views.Training.GroupConfirmation;
using quaveTix.HelperModel;
using quaveTix.Models.Labels;
using quaveTix.Models.Measures;
using quaveTix.Models.Training;
using quaveTix.UI.ViewModel.TerminalMode;
using Application = Xamarin.Forms.Application;
using Device = Xamarin.Forms.Device;
using Environment = System.Environment;

namespace quaveTix.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModulePage : SEContentPage
    {
        /// <summary>
        /// Static one-shot signal. OnAppearing completes it with true after its try/finally, so it
        /// fires whether loading succeeded or threw, and then sets it back to null. Code that
        /// assigns a new source here can await the end of this page's next appearance. When it is
        /// null, the null-conditional call skips it.
        /// </summary>
        public static TaskCompletionSource<bool> PageLoadedTaskCompletionSource;

        /// <summary>
        /// A new instance is created on each InitBeaconScan call, and only after the beacon-scan
        /// conditions pass. Its callbacks either open an inspection object or show the place
        /// options, depending on the relation type the scan was started with.
        /// </summary>
        private BeaconOverlayContentView beaconOverlayContentView;

        /// <summary>
        /// List overlay built once in the constructor on gridOverlay. The place overlay and the
        /// beacon overlay are built on that same grid.
        /// </summary>
        private ListSelectionOverlayContentView inspectionObjectSelectionOverlay;

        /// <summary>
        /// Created only on the first InitializePage pass, while pageAlreadyAppeared is still false.
        /// It is built with PlaceModule.none on the shared gridOverlay. ShowPlaceSelection depends
        /// on that first pass having run.
        /// </summary>
        private PlaceSelectionOverlayContentView placeSelectionOverlayContentView;

        /// <summary>
        /// Message view on gridSammyInfoOverlay. Load uses it for the load-error text and the
        /// nothing-to-do text, each with InitializePage as the retry action. While it is visible,
        /// EnableLoadingState(false) keeps the dashboard list hidden.
        /// </summary>
        private readonly SammyInfoView sammyInfoView;

        /// <summary>
        /// Receives this page's handlers in the constructor. Its IsBusy flag is set only through
        /// EnableLoadingState here, and it gates the segmented control, the place overlay and
        /// HandleScannedMobileRelation.
        /// </summary>
        private readonly DashboardViewModel viewModel;
        /// <summary>
        /// Assigned in each constructor, so it always refers to the navigation of the most recently
        /// constructed ModulePage. Static code can use it to push pages onto the dashboard's stack.
        /// </summary>
        public static INavigation CurrentNavigation { get; private set; }

        /// <summary>
        /// Load reads false as "fetch remote data": it updates the communication center and calls
        /// DashboardManager before reading the local database. When it is true, Load builds the
        /// list from the database only. OnRefresh sets it back to false.
        /// </summary>
        public static bool GotRemoteData;
        /// <summary>
        /// When true, the next OnAppearing skips the task badge update and the dashboard reload.
        /// The finally block in OnAppearing resets it to false, so setting it suppresses exactly
        /// one appearance.
        /// </summary>
        public static bool SkipDashboardUpdate;
        /// <summary>
        /// Settings key that CheckLicences reads into mIsSuperUser; mRole is filled from
        /// SettingManager.GetRole in the same method.
        /// </summary>
        private static readonly string IsSuperUser = "isSuperUser";
        private string mIsSuperUser = "false";
        private string mRole;

        /// <summary>
        /// License name and string value pairs filled by CheckLicences. Consumers treat a license
        /// as on only when the value equals "true" exactly. The cockpit entry is hard-coded to
        /// "true", and the sysLicense entry reads the hasAccessToSysConfig setting. Each key
        /// appears once, so the loops over this list add each module's options at most once.
        /// </summary>
        private List<KeyValuePair<string, string>> kvpLicenses;
        /// <summary>
        /// Menu built from the license list. ViewModel_HandleMenuClick adds it to MainGridContainer
        /// at column 0, row 1 when it is shown, and OverlayMenu_FadeOutAnimationFinished removes it
        /// from the grid again.
        /// </summary>
        private readonly OverlayMenu overlayMenu;

        // to avoid redrawing page if page was redisplayed due back button tap for example
        private bool pageAlreadyAppeared;

        /// <summary>
        /// Labels for the quick-start action sheet, built and sorted once in the constructor.
        /// Rights and licenses are read only at that moment, so later changes appear only on a
        /// newly constructed page.
        /// </summary>
        private List<string> quickStartOptions;

        /// <summary>
        /// Place toolbar item created by SetupToolbar. UpdatePlaceToolbarItem sets or clears its
        /// checkmark badge.
        /// </summary>
        private ToolbarItem placeToolbarItem;

        /// <summary>
        /// While true, InitializePage skips Load, so the dashboard is not loaded while the login
        /// page's authentication is still running.
        /// </summary>
        public bool LoginPageAuthInProgress { get; set; }
        
        /// <summary>
        /// Static count of hardware back presses since the page last disappeared. The first press
        /// shows a hint and is consumed; a press while the count is above zero finishes the app.
        /// OnDisappearing resets it to 0, so both presses must happen without leaving the page.
        /// </summary>
        private static int _androidHardwareBackClickCounter = 0;

        /// <summary>
        /// Index returned by BottomBar when the bell item is added. UpdateTaskItem uses it to set
        /// that item's badge and visibility.
        /// </summary>
        public int TaskIconIndex { get; private set; }

        /// <summary>
        /// Chains to the main constructor with loginPageAuthInProgress set to false.
        /// </summary>
        public ModulePage() : this(false)
        {
        }

        /// <summary>
        /// The order of steps matters here. The view model must exist before SetupBottomBar,
        /// because two bottom-bar items use its MenuClicked and OpenQuickStartMenu. CheckLicences
        /// must run before the OverlayMenu is built and before SetupQuickStartOptions, because both
        /// read kvpLicenses.
        /// </summary>
        public ModulePage(bool loginPageAuthInProgress = false)
        : base(true, true)
        {
            Helper.Logger.WriteLine("### ModulePage ###");
            InitializeComponent();

            // Captured right after InitializeComponent, so the static property always refers to
            // the newest dashboard instance.
            CurrentNavigation = Navigation;

            LoginPageAuthInProgress = loginPageAuthInProgress;

            // These eight delegates let the rows and commands in the view model call back into
            // this page. They cover refresh, starting a survey, the quick-start menu, measures,
            // starting an instruction, instruction comments, inspections and the overlay menu.
            viewModel = new DashboardViewModel(OnRefresh,
                                               HandleStartSurveyClicked,
                                               ViewModel_QuickStartMenuClicked,
                                               HandleMeasureClicked,
                                               HandleInstructionStart,
                                               HandleInstructionCommentClicked,
                                               HandleInspectionClicked,
                                               ViewModel_HandleMenuClick);

            BindingContext = viewModel;

            CheckLicences();

            overlayMenu = new OverlayMenu(kvpLicenses, OverlayMenu_MenuItemSelected, OverlayMenu_CloseMenuClicked);

            inspectionObjectSelectionOverlay = new ListSelectionOverlayContentView(gridOverlay);

            sammyInfoView = new SammyInfoView(gridSammyInfoOverlay);

            Title = "Dashboard";
            // Segment 0 is the module view and segment 1 the chronological view. The labels are
            // only written when the control has exactly two children.
            if (segmentedControl?.Children != null && segmentedControl.Children.Count == 2)
            {
                // this won't update after changing app language, but this isn't important becuase a restart of the app is needed anyway!
                segmentedControl.Children[0].Text = viewModel.SegmentedControlModule;
                segmentedControl.Children[1].Text = viewModel.SegementedControlChronologic;
            }


            // Must come after the view model is created, because two bar items use its commands.
            SetupBottomBar();

            // Switching segments sets the view model's CurrentMode and reloads the whole dashboard
            // through InitializePage.
            segmentedControl.ValueChanged += async (sender, e) =>
            {
                // Changes that arrive before InitializePage has finished once are ignored. That
                // way they cannot start a second load next to the first one that OnAppearing
                // starts.
                if (!pageAlreadyAppeared)
                    return;
                if (viewModel.IsNotBusy)
                {
                    var sControl = sender as SegmentedControl.FormsPlugin.Abstractions.SegmentedControl;
                    // Segment 0 maps to mode 0. Any other segment, or a sender that is not a
                    // SegmentedControl, maps to mode 1.
                    if (sControl != null && sControl.SelectedSegment == 0)
                    {
                        viewModel.CurrentMode = 0;
                    }
                    else
                    {
                        viewModel.CurrentMode = 1;
                    }
                    // Marks the view model busy for the whole reload, so further segment changes
                    // during it are rejected by the else branch below.
                    viewModel.IsBusy = true;
                    Helper.Logger.WriteLine("Segmented control started LOAD.. ");
                    await InitializePage();
                    viewModel.IsBusy = false;
                }
                else
                {
                    // While busy, the switch is rejected and the selection is put back to the
                    // segment for the current mode. The control therefore never shows a mode whose
                    // data was not loaded.
                    if (viewModel.CurrentMode == 0)
                    {
                        segmentedControl.SelectedSegment = 0;
                    }
                    else
                    {
                        segmentedControl.SelectedSegment = 1;
                    }
                }
            };

            SetupQuickStartOptions();
        }

        private void SetupToolbar()
        {
            // The command opens the place action sheet in OnPlaceToolbarItemTapped.
            // placeToolbarItem is kept so its badge can be updated later.
            placeToolbarItem = new ToolbarItem
            {
                IconImageSource = "ic_ort_white",
                Command = new Command(OnPlaceToolbarItemTapped)
            };

            ToolbarItems.Add(placeToolbarItem);
        }

        /// <summary>
        /// Opens the place overlay only when the page is not busy; a chosen place arrives in
        /// OnPlaceSelected.
        /// </summary>
        private void ShowPlaceSelection()
        {            
            if (!viewModel.IsBusy)
            {
                placeSelectionOverlayContentView.Show(OnPlaceSelected);
            }
        }

        private void SetupBottomBar()
        {
            // Items are numbered in the order they are added. Only the bell's index is kept,
            // because only that item gets a badge and can be hidden.
            TaskIconIndex = BottomBar.AddAsyncItem("ic_bell", OnTaskItemTapped);
            BottomBar.AddAsyncItem("ic_qr_code", ScanQRCode);
            BottomBar.AddItem("ic_view_module_white_24dp", viewModel.MenuClicked);
            BottomBar.AddItem("ic_art_schnelluebersicht_white", viewModel.OpenQuickStartMenu);
        }

        private void OnPlaceToolbarItemTapped()
        {
            // The sheet always offers "select place". The destructive reset option, the third
            // argument, is passed only while a place is currently selected, and null hides it.
            var dialogOptions = new List<string>
            {
                viewModel.LabelSelectPlace
            };

            DependencyService.Get<IMessageHelper>().DisplayActionSheet(viewModel.LabelSelect, viewModel.LabelCancel, GlobalSettings.Instance.IsCurrentlyAPlaceSelected ? viewModel.LabelResetPlace : null, dialogOptions.ToArray(), (option) =>
            {
                // The sheet's callback is moved to the main thread before it shows the overlay or
                // starts the refresh, because both change the UI.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (option == viewModel.LabelSelectPlace)
                    {
                        ShowPlaceSelection();
                    }
                    else if (option == viewModel.LabelResetPlace)
                    {
                        await ResetDefaultPlace();
                    }
                });
            });
        }

        /// <summary>
        /// Stores the looked-up place as the global place, updates the badge, then runs OnRefresh.
        /// OnRefresh clears GotRemoteData, so the dashboard is fetched from the server again for
        /// the new place.
        /// </summary>
        private async Task SetDefaultPlace(string placeObjectId)
        {
            RPlace place = DBManager.GetInstance().Find<RPlace>(placeObjectId);
            GlobalSettings.Instance.SetPlace(place);
            UpdatePlaceToolbarItem();
            await OnRefresh();
        }

        /// <summary>
        /// Same sequence as SetDefaultPlace, but clears the global place first, so the badge
        /// disappears and the dashboard reloads without a place.
        /// </summary>
        private async Task ResetDefaultPlace()
        {
            GlobalSettings.Instance.ResetPlace();
            UpdatePlaceToolbarItem();
            await OnRefresh();
        }

        private void UpdatePlaceToolbarItem()
        {
            // Shows the view model's checkmark text in white on red while a place is selected.
            // Passing null as the text removes the badge.
            DependencyService.Get<IToolbarItemBadgeHelper>().SetBadgeText(this, placeToolbarItem, GlobalSettings.Instance.IsCurrentlyAPlaceSelected ? viewModel.UnicodeCheckmark : null, Color.Red, Color.White);
        }

        /// <summary>
        /// Enables/Disables the container of the main dashboard ContentPage
        /// </summary>
        /// <param name="enable"></param>
        public async Task EnableLoadingState(bool enable = true)
        {
            // Each control gets the inverse of enable, so input is blocked exactly while the
            // loading state is on.
            MainMenu.Enable(!enable);
            BottomBar.Enable(!enable);
            EnableToolbar(!enable);

            // Entering the loading state hides the message view and the list. Leaving it shows the
            // list only if the message view is not visible, so an error or nothing-to-do message
            // shown by Load stays up with the list hidden.
            if (enable)
            {
                sammyInfoView?.Hide();
                GridListView.IsVisible = false;
                
                // Awaiting the delay frees the UI thread so the hidden views can render before
                // heavier work starts. Entering the loading state therefore costs at least 200 ms,
                // and leaving it at least 100 ms.
                await Task.Delay(100);
            }
            else
            {
                if (!sammyInfoView.IsVisible)
                {
                    GridListView.IsVisible = true;
                }
            }

            // IsBusy is set after the controls are toggled. Code that checks the view model's
            // IsBusy only sees the new state once this line has run.
            viewModel.IsBusy = enable;

            await Task.Delay(100);
        }

        /// <summary>
        /// Exceptions are caught inside the method because an async void method has no caller that
        /// could observe them.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                if (!SkipDashboardUpdate)
                {
                    // The task badge is updated before the reload, from the count the
                    // communication center already holds.
                    UpdateTaskItem();
                    await InitializePage().ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Helper.Logger.WriteLine(e.Message);
                // If loading throws, the loading state is turned off here so the page is not left
                // with its controls disabled.
                await EnableLoadingState(false);
            }
            finally
            {
                // Runs on every path, whether the reload was skipped, finished or threw. The place
                // badge is refreshed and the one-time skip flag is cleared.
                UpdatePlaceToolbarItem();
                SkipDashboardUpdate = false;
            } 
            
            // Completed only after loading and the finally block have finished. Because the field
            // is cleared right after, the same source is never completed twice.
            PageLoadedTaskCompletionSource?.SetResult(true);
            PageLoadedTaskCompletionSource = null;
        }

        private async Task InitializePage()
        {
            // Always enters the loading state first. Only Load leaves it again, so when Load is
            // skipped below, the page stays in the loading state entered here.
            await EnableLoadingState();
            
            if (!pageAlreadyAppeared)
            {
                // Built once, on the first pass only. Later passes reuse the same overlay.
                placeSelectionOverlayContentView = new PlaceSelectionOverlayContentView(PlaceManager.PlaceModule.none, gridOverlay);
            }

            // ScanQrCode is given this page's Navigation. If it shows a page there, returning from
            // it raises OnAppearing, and this check keeps that return from reloading the dashboard
            // while ScanQRCode is still handling the result.
            if (viewModel != null && !LoginPageAuthInProgress && !viewModel.CurrentlyScanningQRCode)
            {
                Helper.Logger.WriteLine("############   Loading Dashboard ##############");
                await Load();
            }

            // Set only after the first pass. It gates the segmented control's handler and the
            // one-time creation of the place overlay.
            pageAlreadyAppeared = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Hides the menu immediately, using FadeOut(true), so it is not left open when the
            // user comes back.
            OverlayMenu_Hide();
            _androidHardwareBackClickCounter = 0;

            // Detaches the selection handler when the page is covered.
            listview_dashboard.ItemSelected -= Lv_ItemSelected;

            // Make sure that the MainPage is not in loading state when we leave this page!
            MainThread.InvokeOnMainThreadAsync(async () => 
            {
                await EnableLoadingState(false);
                MainMenu.Enable(true);
            });
        }

        private async Task OnRefresh()
        {
            // Clearing the flag makes the next Load fetch from the server and update the
            // communication center again, instead of reading only the local database.
            GotRemoteData = false;
            await InitializePage();
        }

        private async Task Load()
        {
            if (GotRemoteData == false)
            {
                // Communication-center data is refreshed only on remote loads. UpdateTaskItem
                // later reads its count for the bell badge.
                await CommunicationCenterManager.Instance.UpdateCommunicationCenter();
            }
            
            // Reset ViewModel DashboardGroups
            viewModel.DashboardGroups = new ObservableCollection<DashboardViewModel.DashboardGroup>();

            // Stays true when the remote step is skipped, because remote data was already fetched
            // or offline mode is forced. In that case the list is built from local data alone.
            var updateDataSucceeded = true;

            // Forced offline mode skips the server call even when GotRemoteData is false.
            if (GotRemoteData == false && !QueueManager.IsForcedOfflineModeOn())
            {
                var response = await DashboardManager.Instance.Load();

                // On failure the message view offers InitializePage as a retry and the list is
                // hidden. The database step below is then skipped, so the empty DashboardGroups
                // stays in place.
                if (!response.Success)
                {
                    sammyInfoView?.Show(viewModel.ErrorWhileLoadingData, false, InitializePage);
                    GridListView.IsVisible = false;
                }
                updateDataSucceeded = response.Success;
            }


            if (updateDataSucceeded)
            {
                // The three dashboard settings (custom mode, sort direction and item count) decide
                // which item ids the database returns and in what order.
                var dashboardIds = DashboardManager.Instance.GetDashboardItemsFromDb(DashboardSettingsManager.Get().CustomDashboardModeOn, DashboardSettingsManager.Get().DashboardDateSortDescending, DashboardSettingsManager.Get().DashboardItemCount);

                // An empty result shows the nothing-to-do message, again with InitializePage as
                // the retry. InitList is still called, even with no ids.
                if (!dashboardIds.Any())
                {
                    sammyInfoView?.Show(viewModel.NothingToDo, true, InitializePage);
                }
                else
                {
                    sammyInfoView?.Hide();
                    GridListView.IsVisible = true;
                }

                // EnableLoadingState is passed in so InitList can switch the loading state itself
                // while it builds the groups.
                await viewModel.InitList(dashboardIds, EnableLoadingState);
            }

            // Reached on both the success and the failure path, so every completed Load leaves the
            // loading state. The message view decides whether the list becomes visible.
            await EnableLoadingState(false);
        }

        private void OnBeaconPlaceFound(string placeObjectId)
        {
            // A place found by a beacon gets the same option sheet as a place chosen in the
            // overlay.
            HandlePlaceSelectionOptions(placeObjectId);
        }

        private void OnPlaceSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // A list raises this event with a null item when its selection is cleared; that case
            // is ignored.
            if (eventArgs.SelectedItem == null)
            {
                return;
            }

            // Items that are not RPlace objects are ignored.
            if (eventArgs.SelectedItem is RPlace place)
            {
                HandlePlaceSelectionOptions(place.objectId);
            }
        }

        private void HandlePlaceSelectionOptions(string placeObjectId)
        {
            // An id with no matching place in the database shows no sheet at all.
            var place = DBManager.GetInstance().Find<RPlace>(placeObjectId);

            if (place == null)
            {
                return;
            }

            List<string> dialogOptions = new List<string>();

            PlaceManager placeManager = new PlaceManager();

            // The measure overview is always offered. Every other option depends on a user right,
            // a license and the place's module selection.
            dialogOptions.Add(LocalizationPortableLib.Localize.GetString("measure_overview"));

            if (UserRightManager.HasRight("urEditMeasure", false))
            {
                dialogOptions.Add(LocalizationPortableLib.Localize.GetString("measures_title_create"));
            }

            // For each license that is on, that module's options are added only if the module is
            // enabled for this place and the user has the matching access.
            foreach (var kvp in kvpLicenses)
            {
                if (kvp.Key == "suggestionLicense" && kvp.Value == "true")
                {
                    if (SuggestionManager.Instance.IsSuggestionAccessEnabled() && placeManager.IsPlaceInModulePlaceSelection(place.objectId, PlaceManager.PlaceModule.kvp))
                    {
                        var newSuggestionOption = LabelManager.Instance.GetLabel<RSuggestionLabels>("UserCenterQSNewSuggestion");

                        dialogOptions.Add(newSuggestionOption);
                        dialogOptions.Add(LocalizationPortableLib.Localize.GetString("suggestion_submodule_my_suggestions"));
                    }
                }
                else if (kvp.Key == "accidentLicense" && kvp.Value == "true")
                {
                    if (IncidentManagementManager.Instance.IsQuickEntryAllowed() && placeManager.IsPlaceInModulePlaceSelection(place.objectId, PlaceManager.PlaceModule.accident_fastentry))
                    {
                        var quickEntryOption = LabelManager.Instance.GetLabel<RIncidentLabels>("accFastEntryWindowTitle");
                        
                        dialogOptions.Add(quickEntryOption);
                    }
                }
                else if (kvp.Key == "inspectionLicense" && kvp.Value == "true")
                {
                    if (UserRightManager.HasRight("urInspectionShow", false) && placeManager.IsPlaceInModulePlaceSelection(place.objectId, PlaceManager.PlaceModule.inspection))
                    {
                        dialogOptions.Add(LocalizationPortableLib.Localize.GetString("auth_page_dl_indicator_inspection_object"));
                        dialogOptions.Add(LocalizationPortableLib.Localize.GetString("inspection_submodule_inspection"));
                    }
                }
                else if (kvp.Key == "gbuLicense" && kvp.Value == "true")
                {
                    if (UserRightManager.HasRight("urGbuUse", false) && placeManager.IsPlaceInModulePlaceSelection(place.objectId, PlaceManager.PlaceModule.gbu))
                    {
                        var menuLabelRiskAssessment = LabelManager.Instance.GetLocalizedLabel("risk_assessment_edit_risk_assessment");

                        dialogOptions.Add(menuLabelRiskAssessment);
                    }
                    // This check does not depend on urGbuUse or the gbu place selection. It needs
                    // risk-assessment access and the place's pId among the workplace ids. Example:
                    // pId "17" with ids {3, 17} adds the option. A pId that does not parse gives
                    // 0, so the option then appears only if 0 is a workplace id.
                    if (RiskAssessmentManager.Instance.HasUserRiskAssessmentAccess())
                    {
                        int placeIdNumber;
                        var workplaceIds = RiskAssessmentWorkplaceManager.Instance.GetWorkplaceIds();
                        int.TryParse(place.pId, out placeIdNumber);

                        if (workplaceIds.Any(id => id == placeIdNumber))
                        {
                            dialogOptions.Add(LocalizationPortableLib.Localize.GetString("risk_assessment_view_per_workplace"));
                        }
                    }
                }
            }

            // Options are sorted alphabetically by their localized text, so their order depends on
            // the language. OnPlaceSelectionComplete matches the chosen text, not its position.
            dialogOptions = dialogOptions.OrderBy(o => o).ToList();

            // The sheet title is the place label plus the place name. Cancel uses the same
            // "Cancel" string that OnPlaceSelectionComplete checks for.
            DependencyService.Get<IMessageHelper>().DisplayActionSheet($"{viewModel.LabelPlace}: {place.pName}", LocalizationPortableLib.Localize.GetString("Cancel"), null, dialogOptions.ToArray(), (selection) =>
            {
                // The sheet passes back only the chosen text, so the object id is captured here
                // and sent along with it.
                OnPlaceSelectionComplete(placeObjectId, selection);
            });
        }

        private void OnPlaceSelectionComplete(string placeObjectId, string selection)
        {
            // Cancel returns before the loading state is entered, so dismissing the sheet changes
            // nothing.
            if (selection == LocalizationPortableLib.Localize.GetString("Cancel"))
            {
                return;
            }

            // Navigation and the loading state change the UI, so the rest runs on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                OverlayMenu_Hide();
                
                await EnableLoadingState();

                // Each branch rebuilds its label from the same key that
                // HandlePlaceSelectionOptions used. The keys in both methods must stay identical,
                // or a choice will not match any branch.
                if (selection == LocalizationPortableLib.Localize.GetString("measure_overview"))
                {
                    var measurePage = new MeasureStatisticsPage(placeObjectId);
                    await Navigation.PushAsync(measurePage);
                }
                else if (selection == LocalizationPortableLib.Localize.GetString("measures_title_create"))
                {
                    // The measure is created for this place through placeObjectId. The empty first
                    // argument means no existing measure is opened.
                    var createMeasurePage = new MeasurePage("", placeObjectId: placeObjectId);
                    await Navigation.PushAsync(createMeasurePage);
                }
                else if (selection == LabelManager.Instance.GetLabel<RSuggestionLabels>("UserCenterQSNewSuggestion"))
                {
                    var newSuggestionPage = new TerminalSuggestionPage(new TerminalSuggestionViewModel(placeObjectId));
                    await Navigation.PushAsync(newSuggestionPage);
                }
                else if (selection == LocalizationPortableLib.Localize.GetString("suggestion_submodule_my_suggestions"))
                {
                    var suggestionOverviewPage = new SuggestionOverviewPage(placeObjectId);
                    await Navigation.PushAsync(suggestionOverviewPage);
                }
                else if (selection == LabelManager.Instance.GetLabel<RIncidentLabels>("accFastEntryWindowTitle"))
                {
                    // Incident data is loaded before the quick-entry page is created. The place is
                    // set only after the page has been pushed.
                    await IncidentManagementManager.Instance.Load();
                    var quickEntryPage = new IncidentManagementQuickEntryPage();

                    await Navigation.PushAsync(quickEntryPage);
                    quickEntryPage.SetPlace(placeObjectId);
                }
                else if (selection == LocalizationPortableLib.Localize.GetString("auth_page_dl_indicator_inspection_object"))
                {
                    // The inspection pages take the place's pId, not its object id. If the place
                    // is missing, they receive null.
                    RPlace place = DBManager.GetInstance().Find<RPlace>(placeObjectId);
                    var inspectionObjectOverviewPage = new InspectionObjectOverviewPage(place?.pId);
                    await Navigation.PushAsync(inspectionObjectOverviewPage);
                }
                else if (selection == LocalizationPortableLib.Localize.GetString("inspection_submodule_inspection"))
                {
                    var place = DBManager.GetInstance().Find<RPlace>(placeObjectId);
                    var inspectionPage = new InspectionOverviewPage(null, place?.pId);
                    await Navigation.PushAsync(inspectionPage);
                }
                else if (selection == LabelManager.Instance.GetLocalizedLabel("risk_assessment_edit_risk_assessment"))
                {
                    // Both risk-assessment pages take the place's object id and override the back
                    // button.
                    var riskAssessmentPage = new RiskAssessmentPage(placeObjectId, shouldOverrideBackButton: true);
                    
                    await Navigation.PushAsync(riskAssessmentPage);
                }
                else if (selection == LocalizationPortableLib.Localize.GetString("risk_assessment_view_per_workplace"))
                {
                    var workplaceRiskAssessmentPage = new RiskAssessmentWorkplacePage(placeObjectId, shouldOverrideBackButton: true);
                    
                    await Navigation.PushAsync(workplaceRiskAssessmentPage);
                }
                else if (selection == LocalizationPortableLib.Localize.GetString("common_label_use_as_default_place"))
                {
                    await SetDefaultPlace(placeObjectId);
                }

                // Reached after every branch, so the loading state ends once the pushed page is
                // shown. A selection that matches no branch only turns the loading state on and
                // off.
                await EnableLoadingState(false);
            });
        }

        /// <summary>
        /// Builds the quick-start options with the same right and license rules as the place sheet,
        /// but without checking a place's module selection.
        /// </summary>
        private void SetupQuickStartOptions()
        {
            quickStartOptions = new List<string>();

            if (UserRightManager.HasRight("urEditMeasure", false))
            {
                quickStartOptions.Add(LocalizationPortableLib.Localize.GetString("measures_title_create"));
            }

            foreach (var kvp in kvpLicenses)
            {
                if (kvp.Key == "suggestionLicense" && kvp.Value == "true")
                {
                    if (SuggestionManager.Instance.IsSuggestionAccessEnabled())
                    {
                        var newSuggestionOption = LabelManager.Instance.GetLabel<RSuggestionLabels>("UserCenterQSNewSuggestion");

                        quickStartOptions.Add(newSuggestionOption);
                    }
                }
                else if (kvp.Key == "accidentLicense" && kvp.Value == "true")
                {
                    if (IncidentManagementManager.Instance.IsQuickEntryAllowed())
                    {
                        var quickEntryOption = LabelManager.Instance.GetLabel<RIncidentLabels>("accFastEntryWindowTitle");

                        quickStartOptions.Add(quickEntryOption);
                    }
                }
            }
            // Voting depends only on the vote license. Group confirmation needs both the
            // urUsrGrpUw right and the training license set to "true".
            if (SettingManager.HasVoteLicense())
            {
                quickStartOptions.Add(LocalizationPortableLib.Localize.GetString("quickstart_enter_voting"));
            }
            bool hasTrainingLicence = SettingManager.GetValue("trainingLicense", "false") == "true";
            if (UserRightManager.HasRight("urUsrGrpUw", false) && hasTrainingLicence)
            {
                quickStartOptions.Add(LocalizationPortableLib.Localize.GetString("group_confirmation_quickstart_title"));
            }

            // If the API level string does not parse, apiLevel stays 0, so an Android device then
            // shows the beacon option. Example: "30" shows it and "33" hides it.
            int.TryParse(DependencyService.Get<IDeviceInformation>().GetApiLevel(), out int apiLevel);

            // The beacon finder is offered on iOS, and on Android only below API level 31.
            if (Device.RuntimePlatform == Device.iOS || (Device.RuntimePlatform == Device.Android && apiLevel < 31))
            {
                quickStartOptions.Add(viewModel.LabelFindBeacons);
            }

            // Taking a photo is always offered, whatever the rights or licenses.
            quickStartOptions.Add(LocalizationPortableLib.Localize.GetString("quickstart_menu_take_photo"));

            // Sorted with the default string comparison of the current culture.
            // OnQuickStartMenuButtonSelected matches options by their text.
            quickStartOptions.Sort();
        }

        private void ViewModel_QuickStartMenuClicked()
        {
            // The sheet's callback awaits OnQuickStartMenuButtonSelected. Cancel is passed as its
            // own button, so it never appears among the sorted options.
            DependencyService.Get<IMessageHelper>().DisplayActionSheet(
                LocalizationPortableLib.Localize.GetString("quickstart_menu_title"),
                LocalizationPortableLib.Localize.GetString("Cancel"),
                null,
                quickStartOptions.ToArray(),
                async actionSheetSelection => { await OnQuickStartMenuButtonSelected(actionSheetSelection); });
        }

        private async Task OnQuickStartMenuButtonSelected(string actionSheetSelection)
        {
            // Cancel returns before the menu is hidden or the loading state is entered.
            if (actionSheetSelection == LocalizationPortableLib.Localize.GetString("Cancel"))
            {
                return;
            }

            OverlayMenu_Hide();

            // Branches that push a page leave the loading state on here. OnDisappearing turns it
            // off once the new page covers this one.
            await EnableLoadingState();

            if (actionSheetSelection == viewModel.LabelFindBeacons)
            {
                // true is passed here, while the system menu's QR and beacon entry passes false.
                await Navigation.PushAsync(new BeaconRelationPage(true));
            }
            else if (actionSheetSelection == LocalizationPortableLib.Localize.GetString("measures_title_create"))
            {
                var createMeasurePage = new MeasurePage("");

                await Navigation.PushAsync(createMeasurePage);
            }
            else if (actionSheetSelection == LabelManager.Instance.GetLabel<RSuggestionLabels>("UserCenterQSNewSuggestion"))
            {
                var terminalSuggestionViewModel = new TerminalSuggestionViewModel();

                var terminalSuggestionPage = new TerminalSuggestionPage(terminalSuggestionViewModel);
                await Navigation.PushAsync(terminalSuggestionPage);
            }
            else if (actionSheetSelection == LabelManager.Instance.GetLabel<RIncidentLabels>("accFastEntryWindowTitle"))
            {
                // Incident data is loaded before the quick-entry page is created, as in the place
                // and menu paths.
                await IncidentManagementManager.Instance.Load();

                await Navigation.PushAsync(new IncidentManagementQuickEntryPage());
            }
            else if (actionSheetSelection == LocalizationPortableLib.Localize.GetString("quickstart_menu_take_photo"))
            {
                // The photo is taken first. Only a returned file opens the attachment list built
                // from it.
                FileInfoHolder fileInfoHolder = await Helper.CameraHelper.TakePhoto();
                if (fileInfoHolder != null)
                {
                    AttachmentOverviewListPage page = AttachmentOverviewListPage.Create(fileInfoHolder);
                    await Navigation.PushAsync(page);
                }
                else
                {
                    // no value returned means the user cancelled, thus we disable the loading state overlay early.
                    await EnableLoadingState(false);
                }
            }
            else if (actionSheetSelection == LocalizationPortableLib.Localize.GetString("quickstart_enter_voting"))
            {
                // open voting page
                VotingPage page = new VotingPage();
                // Opened without a QR code text, while HandleVotingQrCode passes the scanned text.
                await Navigation.PushAsync(page);
            }
            else if (actionSheetSelection == LocalizationPortableLib.Localize.GetString("group_confirmation_quickstart_title"))
            {
                GroupConfirmationTopicSelectionPage topicListOverview = new GroupConfirmationTopicSelectionPage();
                await Navigation.PushAsync(topicListOverview);
            }
        }

        private async Task ScanQRCode()
        {
            // Enters the loading state before checking the beacon search, so it is left again at
            // the end even when no scan happens.
            await EnableLoadingState(true);
            
            // No QR scan starts while beacons are being searched.
            if (!viewModel.IsSearchingBeacons)
            {
                // Stays true for the whole scan and handling, so that InitializePage skips
                // reloading if this page reappears meanwhile.
                viewModel.CurrentlyScanningQRCode = true;

                var qrCodeScanResult = await QRCodeManager.ScanQrCode(Navigation);
                // A null result or a cancelled scan skips all handling.
                if (qrCodeScanResult != null && qrCodeScanResult.WasCanceledByUser == false)
                {
                    // Voting codes are checked first and never reach the relation lookup.
                    if (VotingManager.IsVotingQrCode(qrCodeScanResult.Result))
                    {
                        await HandleVotingQrCode(qrCodeScanResult.Result);
                    }
                    else
                    {
                        RMobileRelation mobileRelation = null;

                        // Instruction certificate codes are turned into a training relation
                        // without calling LoadQRCodeRelation.
                        if (MobileRelationManager.Instance.IsInstructionCertificateQRCode(qrCodeScanResult.Result.Text))
                        {
                            var instructionId = MobileRelationManager.Instance.GetInstructionIdFromQRCode(qrCodeScanResult.Result.Text);
                            // If no instruction id can be read, mobileRelation stays null and
                            // HandleScannedMobileRelation shows the no-relation alert.
                            if (!string.IsNullOrWhiteSpace(instructionId))
                            {
                                mobileRelation = new RMobileRelation
                                {
                                    RelationType = "training",
                                    RelationId = instructionId
                                };
                            }
                        }
                        else
                        {
                            // Any other code is resolved through LoadQRCodeRelation from its text.
                            mobileRelation = await MobileRelationManager.Instance.LoadQRCodeRelation(qrCodeScanResult.Result?.Text);
                        }

                        await HandleScannedMobileRelation(mobileRelation);
                    }
                }

                // Cleared only after all handling has finished, including any page it pushed.
                viewModel.CurrentlyScanningQRCode = false;
            }

            await EnableLoadingState(false);
        }
        
        private async Task HandleVotingQrCode(Result qrCode)
        {
            (bool isValid, string errorMessage) = VotingManager.Instance.IsQrUrlValid(qrCode.Text);
            
            if (isValid)
            {
                // start voting...
                VotingPage page = new VotingPage(qrCode.Text);
                // A valid code opens the voting page with the full scanned text.
                await Navigation.PushAsync(page);
            }
            else
            {
                // present error message
                DependencyService.Get<IMessageHelper>().DisplayAlert(LocalizationPortableLib.Localize.GetString("Error"), errorMessage, "Ok");
            }
        }
        
        public async Task HandleScannedMobileRelation(RMobileRelation mobileRelation)
        {
            // Enters the loading state only when the page is not already busy, because ScanQRCode
            // may already have entered it.
            if (!viewModel.IsBusy)
            {
                await EnableLoadingState(true);
            }
            // A relation needs a non-blank type and id; otherwise the no-relation alert is shown.
            if (mobileRelation != null && !string.IsNullOrWhiteSpace(mobileRelation.RelationType) && !string.IsNullOrWhiteSpace(mobileRelation.RelationId))
            {
                // Both sides are lowercased, so the type match ignores case: "PLACE", "place" and
                // "Place" all reach the place branch. Any other type does nothing.
                string lowerRelationType = mobileRelation.RelationType.ToLower();

                if (lowerRelationType == "Place".ToLower())
                {
                    await HandleScannedPlaceMobileRelation(mobileRelation);
                }
                else if (lowerRelationType == "Inventory".ToLower())
                {
                    await HandleScannedInspectionObjectMobileRelation(mobileRelation);
                }
                else if (lowerRelationType == "training".ToLower())
                {
                    // IsOptionalTraining decides which parameter gets RelationId. Example: an
                    // optional relation "42" calls HandleInstructionStart(null, "42", false),
                    // which looks the instruction up by utTid "42".
                    await HandleInstructionStart(mobileRelation.IsOptionalTraining ? null : mobileRelation.RelationId, mobileRelation.IsOptionalTraining ? mobileRelation.RelationId : null, false);
                }
            }
            else
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, viewModel.LabelNoRelationFound, viewModel.LabelOk);
            }

            // Always leaves the loading state, including after a dialog or navigation has run.
            await EnableLoadingState(false);
        }

        private async Task HandleScannedInspectionObjectMobileRelation(RMobileRelation mobileRelation)
        {
            // The alert reports its answer through a callback. This completion source turns that
            // into a task, so the scan handling waits until the user answers.
            TaskCompletionSource<bool> displayDialogCompletionSource = new TaskCompletionSource<bool>();

            DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelInspectionObjectFound, $"{mobileRelation.Description}\n\n{viewModel.LabelShowDetails}?", viewModel.LabelYes, viewModel.LabelNo, async (t, confirmed) =>
            {
                if (confirmed)
                {
                    try
                    {
                        // Loading State must be enabled until all InspectionObject data is loaded!!
                        await EnableLoadingState(true);
                        // The object is loaded by id first and then read back from the local
                        // database by Oid. If it is still not there, no page opens and no message
                        // is shown.
                        await InspectionObjectManager.Instance.LoadById(mobileRelation.RelationId, true);

                        var inspectionObject = DBManager.GetInstance().All<RInspectionObject>().FirstOrDefault(o => o.Oid == mobileRelation.RelationId);

                        if (inspectionObject != null)
                        {
                            var inspectionObjectDetailsPage = new InspectionObjectDetailsPage(inspectionObject.Oid, false);

                            await Navigation.PushAsync(inspectionObjectDetailsPage);
                        }
                    }
                    catch (Exception e)
                    {
                        DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, viewModel.LabelInspectionObjectNotFound, viewModel.LabelOk);
                        Helper.Logger.WriteLine(e.Message);
                        // The catch completes the source with false. The TrySetResult below then
                        // does nothing, so the source is never completed twice.
                        displayDialogCompletionSource.SetResult(false);
                    }
                    finally
                    {
                        // Runs after the load or the push, so the loading state entered in this
                        // callback ends on every path.
                        await EnableLoadingState(false);
                    }
                }
                
                // For a "No" answer or a successful open, this completes the source with true and
                // releases the awaiting scan handler.
                displayDialogCompletionSource.TrySetResult(true);
            });

            await displayDialogCompletionSource.Task;
        }

        private async Task HandleScannedPlaceMobileRelation(RMobileRelation mobileRelation)
        {
            TaskCompletionSource<bool> displayDialogCompletionSource = new TaskCompletionSource<bool>();
            
            DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelPlaceFound, $"{mobileRelation.Description}\n\n{viewModel.LabelShowOptions}?", viewModel.LabelYes, viewModel.LabelNo, (confirmed) =>
            {
                if (confirmed)
                {
                    // The place is matched on its pId, not on its object id, against RelationId.
                    // The options sheet then receives the object id.
                    var place = DBManager.GetInstance().All<RPlace>().FirstOrDefault(p => p.pId == mobileRelation.RelationId);

                    if (place != null)
                    {
                        HandlePlaceSelectionOptions(place.objectId);
                    }
                }
                
                // Completed after HandlePlaceSelectionOptions returns, whether the user confirmed
                // or declined.
                displayDialogCompletionSource.SetResult(true);
            });

            await displayDialogCompletionSource.Task;
        }

        private void ViewModel_HandleMenuClick()
        {
            // Clicks during a running fade are ignored, so the menu cannot be added to or removed
            // from the grid twice.
            if (overlayMenu.IsFading())
            {
                return;
            }

            if (viewModel.IsMenuVisible)
            {
                // The handler is removed before it is added, so it stays subscribed exactly once
                // however often the menu fades out.
                overlayMenu.FadeOutAnimationFinished -= OverlayMenu_FadeOutAnimationFinished;
                overlayMenu.FadeOutAnimationFinished += OverlayMenu_FadeOutAnimationFinished;

                overlayMenu.FadeOut();
            }
            else
            {
                // Showing the menu adds it to the grid, at column 0 and row 1, before it fades in.
                MainGridContainer.Children.Add(overlayMenu, 0, 1);
                overlayMenu.FadeIn();
            }

            // The flag is toggled right away. On the hide path the fade-out handler also sets it
            // to false.
            viewModel.IsMenuVisible = !viewModel.IsMenuVisible;
        }

        private void OverlayMenu_CloseMenuClicked()
        {
            // Only a visible menu fades out. IsMenuVisible is cleared later in
            // OverlayMenu_FadeOutAnimationFinished.
            if (viewModel.IsMenuVisible)
            {
                overlayMenu.FadeOutAnimationFinished -= OverlayMenu_FadeOutAnimationFinished;
                overlayMenu.FadeOutAnimationFinished += OverlayMenu_FadeOutAnimationFinished;

                overlayMenu.FadeOut();
            }
        }

        /// <summary>
        /// Used before navigation and in OnDisappearing. It passes true to FadeOut, unlike the two
        /// paths above.
        /// </summary>
        private void OverlayMenu_Hide()
        {
            if (viewModel.IsMenuVisible)
            {
                overlayMenu.FadeOutAnimationFinished -= OverlayMenu_FadeOutAnimationFinished;
                overlayMenu.FadeOutAnimationFinished += OverlayMenu_FadeOutAnimationFinished;

                overlayMenu.FadeOut(true);
            }
        }

        private async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            string measureId;
            try
            {
                // The tapped row is read from the list's SelectedItem rather than from the event
                // arguments.
                if (!(sender is ListView lv))
                {
                    return;
                }

                if (lv.SelectedItem == null)
                {
                    return;
                }

                var dashboardItem = lv.SelectedItem as DashboardViewModel.DashboardItem;

                if (dashboardItem == null)
                {
                    return;
                }

                // Dashboard rows whose stored object is missing or no longer valid are ignored
                // entirely, so the loading state is not touched.
                if (dashboardItem.rDashboard != null && dashboardItem.rDashboard.IsValid)
                {
                    var dashboardType = dashboardItem.rDashboard.Type;
                    switch (dashboardType)
                    {
                        case "training":
                            {
                                await HandleInstructionStart(dashboardItem.rDashboard.Id);
                                break;
                            }
                        case "inspection":
                            {
                                // Queued inspections only show an info alert and do not open.
                                if (dashboardItem.rDashboard.Queued)
                                {
                                    DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.Info, viewModel.QueueInspectionInfo, "Ok", string.Empty);
                                    break;
                                }

                                await HandleInspectionClicked(dashboardItem.rDashboard.Id);
                                break;
                            }
                        case "measure":
                            {
                                measureId = dashboardItem.rDashboard.DetailsObjectId;
                                // Starts out as true and becomes false only when the detail has a
                                // control whose status is not "DONE". If Find returns null,
                                // reading execution throws; that is caught and logged and the
                                // value stays true. So a queued measure opens only if its stored
                                // status is known to be something other than "DONE".
                                bool measureIsDone = true;
                                try
                                {
                                    if (!string.IsNullOrWhiteSpace(measureId))
                                    {
                                        var measureDetail = DBManager.GetInstance().Find<RMeasureDetail>(measureId);
                                        if (measureDetail.execution != null && measureDetail.execution.control != null)
                                        {
                                            measureIsDone = measureDetail.execution.control.status == "DONE";
                                        }
                                    }
                                }
                                catch (Exception exception)
                                {
                                    Helper.Logger.WriteLine(exception.Message);
                                }

                                if (dashboardItem.rDashboard.Queued && measureIsDone)
                                {
                                    DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.Info, viewModel.QueueMeasureInfo, "Ok", string.Empty);
                                    break;
                                }

                                // HandleMeasureClicked repeats the lookup by numeric id and
                                // ignores measures already marked DONE.
                                await HandleMeasureClicked(dashboardItem.rDashboard.Id);

                                break;
                            }
                        case "survey":
                            {
                                var surveyAssignmentId = dashboardItem.rDashboard.DetailsObjectId;
                                var surveyAssignment = DBManager.GetInstance().Find<RSurveyAssignment>(surveyAssignmentId);
                                if (surveyAssignment != null)
                                {
                                    // Default values for "open survey dialog"
                                    var openDialogTitle = "";
                                    var openDialogMessage = "";
                                    var openDialogPositiveAction = "";
                                    var openDialogNegativeAction = "";
                                    bool openOpenSurveyDialog = false;

                                    // Any status other than "done" offers the normal start dialog
                                    // with the survey's name.
                                    if (surveyAssignment.status != "done")
                                    {
                                        // If the survey is not done yet -> show standard open dialog
                                        openDialogTitle = surveyAssignment.name;
                                        openDialogMessage = LocalizationPortableLib.Localize.GetString("survey_overview_start_survey");
                                        openDialogPositiveAction = LocalizationPortableLib.Localize.GetString("common_label_start");
                                        openDialogNegativeAction = LocalizationPortableLib.Localize.GetString("Cancel");
                                        openOpenSurveyDialog = true;
                                    }
                                    else
                                    {
                                        var currentUser = new UserManager().GetUser();
                                        // A done survey can be reopened only when its cuId matches
                                        // the current user's id. Otherwise no dialog is shown and
                                        // the tap does nothing.
                                        if (currentUser != null && surveyAssignment.status == "done" && surveyAssignment.cuId == currentUser.Id)
                                        {
                                            // If the current user is currently working on this this done survey -> allow reopening to adjust it
                                            openDialogTitle = LocalizationPortableLib.Localize.GetString("survey_overview_confirm_dialog_title");
                                            openDialogMessage = LocalizationPortableLib.Localize.GetString("survey_overview_confirm_dialog_msg");
                                            openDialogPositiveAction = LocalizationPortableLib.Localize.GetString("Yes");
                                            openDialogNegativeAction = LocalizationPortableLib.Localize.GetString("No");
                                            openOpenSurveyDialog = true;
                                        }
                                    }

                                    if (openOpenSurveyDialog)
                                    {
                                        // The dialog callback enters the loading state again
                                        // itself, because the line after the switch has already
                                        // left it by the time the user answers.
                                        DependencyService.Get<IMessageHelper>().DisplayAlert(openDialogTitle, openDialogMessage, openDialogPositiveAction, openDialogNegativeAction, async (s, startSurvey) =>
                                        {
                                            if (startSurvey)
                                            {
                                                await EnableLoadingState(true);
                                                await HandleStartSurveyClicked(surveyAssignment.id, surveyAssignment.ObjectId);
                                            }
                                        });
                                    }

                                    break;
                                }

                                // Reached only when the assignment is not in the database.
                                DependencyService.Get<IMessageHelper>().DisplayToast("Could not find survey assignemnt in db", true);
                                break;
                            }
                    }

                    // Every handled type ends here with the loading state off, because the
                    // switch's breaks lead to this line.
                    await EnableLoadingState(false);
                }
            }
            catch (Realms.Exceptions.RealmException realmException)
            {
                // Database and other errors are only logged; the page keeps whatever loading state
                // it had at that point.
                Helper.Logger.WriteLine("FATAL DASHBOARD ERROR realm exception: " + realmException.Message);
            }
            catch (Exception ex)
            {
                Helper.Logger.WriteLine("FATAL DASHBOARD ERROR exception: " + ex.Message);
            }
        }

        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            
        }

        public async Task HandleStartSurveyClicked(int surveyId, string surveyAssignmentObjectId)
        {
            await EnableLoadingState(true);

            // InitSurveyStart returns either a page to show or an error message. The page is
            // pushed modally, and the message is shown as a toast.
            var (pageToLoad, errorMessage) = await SurveyManagementManager.Instance.InitSurveyStart<RSurveyAssignment>(surveyId, surveyAssignmentObjectId);
            if (pageToLoad != null)
            {
                await this.Navigation.PushModalAsync(pageToLoad);
            }
            else
            {
                DependencyService.Get<IMessageHelper>().DisplayToast(errorMessage, true);
            }

            // Always leaves the loading state, whether the page was pushed or the toast was shown.
            await EnableLoadingState(false);
        }

        private async Task HandleMeasureClicked(string measureId)
        {
            // An id that does not parse becomes 0, which normally finds no measure and shows the
            // not-found toast.
            int.TryParse(measureId, out var measureIdNumber);
            var realm = DBManager.GetInstance();
            var measureDetail = realm.All<RMeasureDetail>().FirstOrDefault(m => m.id == measureIdNumber);
            if (measureDetail == null)
            {
                DependencyService.Get<IMessageHelper>().DisplayToast(LocalizationPortableLib.Localize.GetString("measure_not_found"), true);
                return;
            }

            // A stored measure that is no longer valid shows the same not-found toast as a missing
            // one.
            if (!measureDetail.IsValid)
            {
                DependencyService.Get<IMessageHelper>().DisplayToast(LocalizationPortableLib.Localize.GetString("measure_not_found"), true);
                return;
            }

            // Measures whose control status is DONE do not open and show no message. A measure
            // with no execution or control counts as not done and opens.
            if (measureDetail.execution?.control?.status != "DONE")
            {
                await EnableLoadingState(true);

                await Navigation.PushAsync(new MeasurePage(measureDetail.ObjectId, area: measureDetail.area, areaId: measureDetail.areaId));

                await EnableLoadingState(false);
            }
        }

        private async Task HandleInstructionStart(string instructionId, string instructionTId = null, bool shouldStartAsGroupInstruction = false)
        {
            await EnableLoadingState(true);

            RInstruction instruction = null;
            // A non-blank utId takes priority. Only when it is blank is the instruction looked up
            // by utTid, and that path has no server fallback.
            if (!string.IsNullOrWhiteSpace(instructionId))
            {
                instruction = DBManager.GetInstance().All<RInstruction>().FirstOrDefault(i => i.utId == instructionId);
                if (instruction == null)
                {
                    // we need to load all since we cannot get a single remote object anymore
                    await InstructionManager.Instance.LoadAll();
                    
                    // The second lookup runs after LoadAll has refreshed all instructions.
                    instruction = DBManager.GetInstance().All<RInstruction>().FirstOrDefault(i => i.utId == instructionId);
                }
            }
            else if (!string.IsNullOrWhiteSpace(instructionTId))
            {
                instruction = DBManager.GetInstance().All<RInstruction>().FirstOrDefault(i => i.utTid == instructionTId);
            }

            if (instruction == null)
            {
                DependencyService.Get<IMessageHelper>().DisplayToast("Could not find instruction", true);
                await EnableLoadingState(false);
                return;
            }

            // The checks run in this order: utId "0" is passed to the optional-training handler.
            // Then comes the can't-start rule (utCanStart "0" and not done), then a standard
            // instruction with zero pages and not done, then offline or forced offline. Only after
            // all of them is the start dialog shown.
            if (instruction.utId == "0")
            {
                InstructionManager.Instance.HandleOptionalTrainingStart(Navigation, instruction);
                await EnableLoadingState(false);
            }
            else if (instruction.utCanStart == "0" && instruction.utStatus != "done")
            {
                DependencyService.Get<IMessageHelper>().DisplayToast(LocalizationPortableLib.Localize.GetString("instruction_cannot_start_instruction_toast") + "\n(" + instruction.StatusLabel + ")", true);
                await EnableLoadingState(false);
            }
            else if (instruction.utPages == "0" && instruction.tType == "standard" && instruction.utStatus != "done")
            {
                DependencyService.Get<IMessageHelper>().DisplayToast(LocalizationPortableLib.Localize.GetString("instruction_cannot_start_instruction_no_slides_available"), true);
                await EnableLoadingState(false);
            }
            else if (Connectivity.NetworkAccess == NetworkAccess.None || QueueManager.IsForcedOfflineModeOn())
            {
                var youAreOfflineString = LocalizationPortableLib.Localize.GetString("you_are_offline_hint");
                var cannotStartInstructionString = LocalizationPortableLib.Localize.GetString("instruction_cannot_start_instruction_toast");
                DependencyService.Get<IMessageHelper>().DisplayToast($"{youAreOfflineString}. {cannotStartInstructionString}", true);
                await EnableLoadingState(false);
            }
            else
            {
                // A document started normally gets the document text, and any group start gets the
                // group text. Everything else gets the standard text. Example: a document started
                // as a group uses the group text.
                var startMessage = instruction.tType == "document" && !shouldStartAsGroupInstruction
                    ? LocalizationPortableLib.Localize.GetString("topic_exe_v2_start_dialog_document")
                    : shouldStartAsGroupInstruction
                        ? LocalizationPortableLib.Localize.GetString("topic_exe_v2_action_sheet_option_start_group")
                        : LocalizationPortableLib.Localize.GetString("topic_exe_v2_start_dialog_standard");

                var dialogTask = DisplayAlert(instruction.utHeadline, startMessage, "Ok", LocalizationPortableLib.Localize.GetString("Cancel"));

                if (dialogTask == null)
                {
                    return;
                }

                // The result is true when "Ok" is pressed, because that is the accept button of
                // the dialog.
                var actionConfirmed = await Task.Run(() => dialogTask);

                if (actionConfirmed)
                {
                    bool actionChosen = false;

                    // The continue-or-restart question is asked only when the configuration allows
                    // continuing from utLastPage. Otherwise actionChosen stays false and the URL
                    // is built for a fresh start.
                    if (InstructionConfigManager.Instance.UserMayContinueTraining(instruction.utLastPage, instruction.tType == "document", instruction.utStatus == "done"))
                    {
                        actionChosen = await ShowContinueInstructionDialog();
                    }

                    (bool, string) instructionUrlGenerationResult = InstructionManager.Instance.GenerateInstructionUrl(instruction, actionChosen, shouldStartAsGroupInstruction);

                    // Item1 marks success. Item2 holds the URL on success and the message to show
                    // on failure.
                    if (instructionUrlGenerationResult.Item1)
                    {
                        var instructionPage = new InstructionExecutionPageV2(instructionUrlGenerationResult.Item2, instruction.tType == "document", shouldStartAsGroupInstruction, instruction.utTid, instruction.utRevisiondate);

                        if (shouldStartAsGroupInstruction)
                        {
                            // After a group instruction, the callback pushes the group
                            // confirmation page modally without animation, clears the skip flag so
                            // the dashboard updates on its next appearance, and ends the loading
                            // state.
                            instructionPage.SetGroupInstructionCallback(async (utTid) =>
                            {
                                await EnableLoadingState(true);
                                await Navigation.PushModalAsync(new InstructionGroupConfirmationPage(utTid, false), false);
                                SkipDashboardUpdate = false;
                                await EnableLoadingState(false);
                            });
                        }

                        // The instruction page is pushed modally, after the optional group
                        // callback has been attached.
                        await Navigation.PushModalAsync(instructionPage);
                    }
                    else
                    {
                        DependencyService.Get<IMessageHelper>().DisplayToast(instructionUrlGenerationResult.Item2, true);
                    }
                }

                // Reached whether the user confirmed or cancelled, so the start dialog always ends
                // the loading state.
                await EnableLoadingState(false);
            }
        }

        private async Task<bool> ShowContinueInstructionDialog()
        {
            // Turns the alert's callback into a task. The positive button means "continue", so
            // true means continue and false means start again.
            TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>();

            DependencyService.Get<IMessageHelper>().DisplayAlert("Info", LocalizationPortableLib.Localize.GetString("topic_exe_v2_restart_dialog_msg"), LocalizationPortableLib.Localize.GetString("topic_exe_v2_restart_dialog_action_continue"), LocalizationPortableLib.Localize.GetString("topic_exe_v2_restart_dialog_action_start_again"), (posSelection) =>
            {
                completionSource.SetResult(posSelection);
            });

            return await completionSource.Task;
        }

        private async Task HandleInstructionCommentClicked(string instructionId)
        {
            await EnableLoadingState(true);

            RInstruction instruction = DBManager.GetInstance().All<RInstruction>().FirstOrDefault(i => i.utId == instructionId);
            // The comment page needs a numeric instruction id, so an instruction whose utId does
            // not parse shows the same toast as a missing one.
            if (instruction != null && int.TryParse(instruction.utId, out var instructionIdNumber))
            {
                var dataDict = CommentManager.Instance.GetDetailsDictionary_TypeBeforeExecution(instructionIdNumber);

                // The page is opened for type "usertopic". Its anonymous-comment option comes from
                // the instruction configuration.
                var page = new CommentPage(dataDict, instruction.utHeadline, instructionIdNumber, InstructionConfigManager.Instance.UserMaySendAnonymousComment(), "usertopic", true)
                {
                    CommentUploadFinishedSuccessfully = async delegate { await Navigation.PopModalAsync(); },
                    ClosedPage = async delegate { await Navigation.PopModalAsync(); }
                };

                await Navigation.PushModalAsync(page);
            }
            else
            {
                DependencyService.Get<IMessageHelper>().DisplayToast("Could not find instruction or parse utId", true);
            }

            await EnableLoadingState(false);
        }

        private async Task HandleInspectionClicked(string inspectionId)
        {
            await EnableLoadingState(true);
            // An id that does not parse opens the details page with 0.
            int.TryParse(inspectionId, out var inspectionIdNumber);
            var inspectionDetailsPage = new InspectionDetailsPage(inspectionIdNumber);
            await Navigation.PushAsync(inspectionDetailsPage);

            await EnableLoadingState(false);
        }

        private void OverlayMenu_FadeOutAnimationFinished(object sender, EventArgs e)
        {
            // Removing the menu from the grid at the end of the fade lets the next show add it
            // again.
            viewModel.IsMenuVisible = false;
            MainGridContainer.Children.Remove(overlayMenu);
        }

        private async Task OverlayMenu_MenuItemSelected(string arg)
        {
            // The menu is hidden and the loading state entered before the selected label is
            // matched against the menu entries.
            OverlayMenu_Hide();

            await EnableLoadingState(true);

            Page page = null;

            if (arg == LocalizationPortableLib.Localize.GetString("inspection_submodule_inspection"))
            {
                page = new InspectionOverviewPage(null, null);
            }
            else if (arg == LocalizationPortableLib.Localize.GetString("inspection_submodule_objects"))
            {
                page = new InspectionObjectOverviewPage(null);
            }
            else if (arg == LocalizationPortableLib.Localize.GetString("inspection_submodule_locate_object"))
            {
                // Locating an object starts a beacon scan instead of a page, so page stays null
                // and the loading state is turned off below. The scan's callbacks turn it off
                // again when they finish.
                await InitBeaconScan("Inventory");
            }
            else if (arg == LocalizationPortableLib.Localize.GetString("inspection_maintenance_log"))
            {
                page = new InspectionMaintenanceLogOverviewPage(0);
            }
            else if (arg == LabelManager.Instance.GetLabel<RSuggestionLabels>("UserCenterQSNewSuggestion"))
            {
                var terminalSuggestionViewModel = new TerminalSuggestionViewModel();
                page = new TerminalSuggestionPage(terminalSuggestionViewModel);
            }
            else if (arg == LocalizationPortableLib.Localize.GetString("suggestion_submodule_my_suggestions"))
            {
                var suggestionOverviewPage = new SuggestionOverviewPage();
                page = suggestionOverviewPage;
            }
            else if (arg == LabelManager.Instance.GetLabel<RIncidentLabels>("accFastEntryWindowTitle"))
            {
                await IncidentManagementManager.Instance.Load();
                var quickEntryOverviewPage = new IncidentManagementQuickEntryPage();
                page = quickEntryOverviewPage;
            }
            else if (arg == LabelManager.Instance.GetLocalizedLabel("risk_assessment_edit_risk_assessment"))
            {
                page = new RiskAssessmentPage(null, shouldOverrideBackButton: true);
            }
            else if (arg == LocalizationPortableLib.Localize.GetString("risk_assessment_view_per_workplace"))
            {
                page = new RiskAssessmentWorkplacePage(null, shouldOverrideBackButton: true);
            }
            else if (arg == LocalizationPortableLib.Localize.GetString("ModuleSystemSubQR-Codes"))
            {
                page = new QRRelationPage();
            }
            else if (arg == LocalizationPortableLib.Localize.GetString("ModuleSystemSubIBeacons"))
            {
                page = new BeaconRelationPage(false);
            }
            else if (arg == LocalizationPortableLib.Localize.GetString("ModuleTrainingSub_overview"))
            {
                page = new TrainingOverviewPageV2();
            }
            else if (arg == LabelManager.Instance.GetLabel<REditorLabels>("dlgTitleTopicOptional"))
            {
                page = new OptionalTrainingOverviewPage(null);
            }
            else if (arg == LocalizationPortableLib.Localize.GetString("ModuleCockpitSub_Checkup"))
            {
                page = new ArbMedCheckupOverviewPage();
            }
            else if (arg == LocalizationPortableLib.Localize.GetString("ModuleCockpitSub_SafetyPass"))
            {
                page = new SafetyPassPage();
            }
            else if (arg == LocalizationPortableLib.Localize.GetString("ModuleAttachementsClipboard"))
            {
                page = AttachmentOverviewListPage.Create(null);
            }
            else if (arg == LocalizationPortableLib.Localize.GetString("ModuleSurveySub_overview"))
            {
                // v2: new SurveyOverviewPageV2() is used
                page = new SurveyOverviewPageV2();
            }
            else if (string.Equals(arg, LocalizationPortableLib.Localize.GetString("common_label_my_documents")))
            {
                // User attachments are loaded before the list page is built, and the page's
                // toolbar items are removed after construction.
                var attachmentOverviewListPage
                    = new AttachmentOverviewListPage(
                        (await AttachmentManager.Instance.LoadUserAttachments()).ToList(),
                        typeof(string),
                        0,
                        "",
                        true,
                        false
                    );
                attachmentOverviewListPage.RemoveToolbarItems();
                page = attachmentOverviewListPage;
            }
            else if (arg == LocalizationPortableLib.Localize.GetString("measure_overview"))
            {
                // The measure overview needs network access and forced offline mode to be off;
                // otherwise a toast is shown and page stays null.
                if (Connectivity.NetworkAccess == NetworkAccess.None || QueueManager.IsForcedOfflineModeOn())
                {
                    var youAreOfflineString = LocalizationPortableLib.Localize.GetString("you_are_offline_hint");
                    var measuresCannotBeLoadedString = LocalizationPortableLib.Localize.GetString("measure_overview_cannot_be_loaded");
                    DependencyService.Get<IMessageHelper>().DisplayToast($"{youAreOfflineString}. {measuresCannotBeLoadedString}", true);
                }
                else
                {
                    page = new MeasureStatisticsPage();
                }
            }
            else if (arg == LabelManager.Instance.GetLabel<RSurveyLabels>("userSurveyAdhocExecution"))
            {
                page = new AdhocOverviewPage();
            }
            else if (arg == LocalizationPortableLib.Localize.GetString("gatekeeper_attendees"))
            {
                page = new GatekeeperAttendeeOverviewPage();
            }
            else if (arg == LocalizationPortableLib.Localize.GetString("quickstart_enter_voting"))
            {
                page = new VotingPage();
            }
            
            // A pushed page leaves the loading state to OnDisappearing. When no page was chosen,
            // such as offline measures, the beacon scan or an unmatched label, it is turned off
            // here.
            if (page != null)
            {
                await Navigation.PushAsync(page);
            }
            else
            {
                await EnableLoadingState(false);
            }
        }

        private void CheckLicences()
        {
            // Role and super-user flag are read together with the licenses in the same constructor
            // call.
            mRole = SettingManager.GetRole();
            mIsSuperUser = SettingManager.GetValue(IsSuperUser);

            kvpLicenses = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("cockpitLicense", "true"),
                new KeyValuePair<string, string>("surveyLicense", SettingManager.GetValue("surveyLicense")),
                new KeyValuePair<string, string>("accidentLicense", SettingManager.GetValue("accidentLicense")),
                new KeyValuePair<string, string>("trainingLicense", SettingManager.GetValue("trainingLicense")),
                new KeyValuePair<string, string>("medicalLicense", SettingManager.GetValue("medicalLicense")),
                new KeyValuePair<string, string>("inspectionLicense", SettingManager.GetValue("inspectionLicense")),
                new KeyValuePair<string, string>("suggestionLicense", SettingManager.GetValue("suggestionLicense")),
                new KeyValuePair<string, string>("legaldbLicense", SettingManager.GetValue("legaldbLicense")),
                new KeyValuePair<string, string>("gatekeeperLicense", SettingManager.GetValue("gatekeeperLicense")),
                new KeyValuePair<string, string>("gbuLicense", SettingManager.GetValue("gbuLicense")),
                new KeyValuePair<string, string>("sysLicense", SettingManager.GetValue("hasAccessToSysConfig")),
            };
        }

        private void Lv_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clears the list's selection so no row stays highlighted.
            listview_dashboard.SelectedItem = null;
        }

        protected override bool OnBackButtonPressed()
        {
            // A second press, with the counter above zero, finishes the app through the platform
            // service and then hands the press to the base class.
            if (_androidHardwareBackClickCounter > 0)
            {
                DependencyService.Get<IFinishApp>().FinishApp();
                return base.OnBackButtonPressed();
            }

            // check for first click to avoid starting multiple instances of information toast
            if (_androidHardwareBackClickCounter < 1)
            {
                // The hint toast is shown on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<IMessageHelper>()
                    .DisplayToast(LocalizationPortableLib.Localize.GetString("about_page_android_hw_back_button_press_hint"), true);
                });
                // The first press is counted and consumed by returning true, so the page stays
                // open.
                _androidHardwareBackClickCounter++;
                return true;
            }
            return base.OnBackButtonPressed();
        }

        public bool IsBusy()
        {
            // Lets other code check the view model's busy flag before it acts on this page.
            return viewModel.IsBusy;
        }

        private async Task OnTaskItemTapped()
        {
            await EnableLoadingState(true);

            // The task overview is pushed between entering and leaving the loading state.
            CommunicationCenterTaskOverviewPage taskOverview = new CommunicationCenterTaskOverviewPage();
            await Navigation.PushAsync(taskOverview);

            await EnableLoadingState(false);
        }

        public void UpdateTaskItem()
        {
            // A positive count shows the item with the count as its badge; zero hides the item and
            // clears the badge. Example: a count of 3 shows a badge of "3".
            var count = CommunicationCenterManager.Instance.GetCount();
            BottomBar.SetBadge(TaskIconIndex, count > 0 ? count.ToString() : null);
            BottomBar.ShowItem(TaskIconIndex, count > 0);
        }

        private async Task InitBeaconScan(string relationType)
        {
            // Nothing happens unless the permission manager reports that the conditions for a
            // beacon scan are met.
            if (await PermissionManager.Instance.CheckConditionsForBeaconScan())
            {
                beaconOverlayContentView = new BeaconOverlayContentView(gridOverlay, async () =>
                    {
                        // Closing the overlay brings the navigation bar back. This callback
                        // returns true.
                        NavigationPage.SetHasNavigationBar(this, true);
                        return await Task.FromResult(true);
                    }, async (objectId) =>
                    {
                        NavigationPage.SetHasNavigationBar(this, true);

                        // A found object id opens the inspection object when relationType is
                        // exactly "Inventory", and the place options for any other type.
                        if (!string.IsNullOrWhiteSpace(objectId))
                        {
                            if (relationType.Equals("Inventory"))
                            {
                                await OpenInspectionPage(objectId);
                            }
                            else
                            {
                                HandlePlaceSelectionOptions(objectId);
                            }
                        }
                        else
                        {
                            // When no object is found, an error alert is shown and awaited through
                            // a completion source before the loading state is turned off.
                            TaskCompletionSource<bool> displayDialogCompletionSource = new TaskCompletionSource<bool>();
                            DependencyService.Get<IMessageHelper>().DisplayAlert(
                                    LocalizationPortableLib.Localize.GetString(LocalizationPortableLib.Localize.GetString("Error")),
                                    relationType.Equals("Inventory") ?
                                    LocalizationPortableLib.Localize.GetString("beacon_overlay_inspection_link_not_found") :
                                    LocalizationPortableLib.Localize.GetString("beacon_overlay_place_link_not_found"),
                                    "Ok",
                                    null,
                                    (pos) =>
                                    {
                                        displayDialogCompletionSource.SetResult(true);
                            });


                            await displayDialogCompletionSource.Task;
                        }
                        // Runs after the result is handled or the alert is answered.
                        await EnableLoadingState(false);
                    },
                    relationType);

                // The navigation bar is hidden only after Show returns; both overlay callbacks
                // show it again.
                await beaconOverlayContentView.Show();
                
                NavigationPage.SetHasNavigationBar(this, false);
            }
        }

        private async Task OpenInspectionPage(string objectId)
        {
            await EnableLoadingState(true);

            // The object details page gets the object id and false as its second argument, as in
            // the inspection QR path.
            await Navigation.PushAsync(new InspectionObjectDetailsPage(objectId, false));
            await EnableLoadingState(false);
        }
    }
}
