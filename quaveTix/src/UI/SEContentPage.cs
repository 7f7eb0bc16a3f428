/*
 * A base Xamarin.Forms page that adds a connectivity toolbar button and a bottom bar, and checks
 * mandatory entry fields. The button shows the online, offline or forced-offline state and carries
 * a badge with the number of not-uploaded queue items. The constructor builds the button and a
 * connectivity handler, and OnAppearing and OnDisappearing attach and detach that handler. The
 * handler and the dialog callbacks change QueueManager's forced-offline flag and
 * GlobalSettings.Instance.WasOffline, then redraw the icon. After the first size allocation, a
 * breadth-first walk of Content collects the EntryContentView fields and the first ScrollView,
 * which AreMandatoryFieldsValid later uses to validate and scroll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Interfaces;
using quaveTix.Manager.Api;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.Login;
using Xamarin.Essentials;
using Xamarin.Forms;
using Localize = LocalizationPortableLib.Localize;

namespace quaveTix.UI
{
    /// <summary>
    /// Subclasses get all of this by passing constructor flags; the connectivity and queue state
    /// lives in the static QueueManager and in GlobalSettings.Instance, so every instance reads and
    /// writes the same state.
    /// </summary>
    public class SEContentPage : ContentPage
    {

        /// <summary>
        /// Null when no connectivity flag is set, when hideConnectivity is true, or when terminal
        /// mode is on; every method that touches it checks for null first.
        /// </summary>
        private readonly ToolbarItem toolbarItemConnectivityStatus;
        /// <summary>
        /// Null unless connectivity was requested and not hidden; OnAppearing and OnDisappearing
        /// subscribe it only when it is set. It is still created in terminal mode, where the
        /// toolbar item is not, so offline tracking and the queue dialog still run there.
        /// </summary>
        private readonly EventHandler<ConnectivityChangedEventArgs> connectivityChangedHandler;
        /// <summary>
        /// When false, FindCustomElements never runs, mandatoryFields stays null, and
        /// AreMandatoryFieldsValid always returns true.
        /// </summary>
        private readonly bool handleMandatoryFields;
        /// <summary>
        /// Null until the first size allocation and built only once, so EntryContentViews added to
        /// the content later are not checked.
        /// </summary>
        private List<EntryContentView> mandatoryFields;
        /// <summary>
        /// The first ScrollView of the content, found with the mandatory fields after the first
        /// size allocation; null before that or without one.
        /// </summary>
        protected ScrollView scrollView;
        /// <summary>
        /// When null or whitespace, the toast falls back to the localized missing-input hint.
        /// </summary>
        private string customInvalidEntryMessage;

        private BottomBarContentView bottomBar;
        /// <summary>
        /// Created lazily on the first read; every later read returns the same instance, whether or
        /// not InitializeBottomBar could place it in a Grid.
        /// </summary>
        public BottomBarContentView BottomBar
        {
            get
            {
                if (bottomBar == null)
                {
                    InitializeBottomBar();
                }
                return bottomBar;
            }
        }


        #region CustomBackButton
        public static readonly BindableProperty EnableBackButtonOverrideProperty =
           BindableProperty.Create("EnableBackButtonOverride", typeof(bool), typeof(SEContentPage), false);

        public Action CustomBackButtonAction { get; set; }

        public bool EnableBackButtonOverride
        {
            get => (bool)GetValue(EnableBackButtonOverrideProperty);
            set => SetValue(EnableBackButtonOverrideProperty, value);
        }
        #endregion

        /// <summary>
        /// Raised with the user's answer to the go-to-forced-offline dialog, before this page
        /// unsubscribes and acts on it.
        /// </summary>
        public event EventHandler<bool> BeforeGoToForcedOfflineMode;
        private static bool isCurrentlyDialogPresented = false;

        private bool showQueueMessage = true;
        /// <summary>
        /// When false, clicks on the connectivity button are ignored; only EnableToolbar changes
        /// it.
        /// </summary>
        private bool isToolbarEnabled = true;

        /// <summary>
        /// Constructor options this page has no behaviour for; subclasses can read them.
        /// </summary>
        protected bool IsLogoutButtonHidden { get; }
        protected bool HasScanButton { get; }
        protected bool HasUserAndPlace { get; }
        protected bool ShowsActivityIndicator { get; }
        protected bool NeedsToBeReloaded { get; }
        protected bool HasCustomNavigationBar { get; }
        protected bool IsShakeSensorRequested { get; }

        /// <summary>
        /// Raised with the user's answer to the go-online dialog, before forced offline mode is
        /// changed.
        /// </summary>
        public event EventHandler<bool> BeforeForceOfflineInfoDialog;
        /// <summary>
        /// Creates an instance of the SEContentPage
        /// </summary>
        /// <param name="useDefaultToolbarItems">Registers whether or not the connectivity button should be included in the toolbarItems</param>
        /// <param name="handleMandatoryFields">Allows for setting whether or not mandatory fields should be handled by the content page</param>
        /// <param name="initToolbarItems">Also asks for the default toolbar items, the connectivity button.</param>
        /// <param name="showConnectivityStatus">Asks for the connectivity button.</param>
        /// <param name="showConectivityStatus">Same as showConnectivityStatus.</param>
        /// <param name="showConnectionStatus">Same as showConnectivityStatus.</param>
        /// <param name="addToolbarConnectivityStatus">Same as showConnectivityStatus.</param>
        /// <param name="addCloseConnectionToolbarItem">Asks for the connectivity button, whose dialog offers to close the connection (forced offline mode).</param>
        /// <param name="hideConnectivity">Leaves out the connectivity button and its connectivity handling, whatever the other flags ask for.</param>
        /// <param name="hideLogoutButton">Stored in IsLogoutButtonHidden; this page builds no logout button.</param>
        /// <param name="withScanButton">Stored in HasScanButton.</param>
        /// <param name="withUserAndPlace">Stored in HasUserAndPlace.</param>
        /// <param name="showActivityIndicator">Stored in ShowsActivityIndicator.</param>
        /// <param name="needToBeReloaded">Stored in NeedsToBeReloaded.</param>
        /// <param name="showCustomNavigationBar">Stored in HasCustomNavigationBar.</param>
        /// <param name="registerShakeSensor">Stored in IsShakeSensorRequested; there is no shake sensor here.</param>
        /// <param name="useSafeArea">Sets the iOS safe-area setting of the page.</param>
        public SEContentPage(bool useDefaultToolbarItems = true, bool handleMandatoryFields = true,
            bool initToolbarItems = false, bool showConnectivityStatus = false, bool showConectivityStatus = false,
            bool showConnectionStatus = false, bool addToolbarConnectivityStatus = false,
            bool addCloseConnectionToolbarItem = false, bool hideConnectivity = false, bool hideLogoutButton = false,
            bool withScanButton = false, bool withUserAndPlace = false, bool showActivityIndicator = false,
            bool needToBeReloaded = false, bool showCustomNavigationBar = false, bool registerShakeSensor = false,
            bool useSafeArea = true)
        {
            this.handleMandatoryFields = handleMandatoryFields;

            IsLogoutButtonHidden = hideLogoutButton;
            HasScanButton = withScanButton;
            HasUserAndPlace = withUserAndPlace;
            ShowsActivityIndicator = showActivityIndicator;
            NeedsToBeReloaded = needToBeReloaded;
            HasCustomNavigationBar = showCustomNavigationBar;
            IsShakeSensorRequested = registerShakeSensor;

            // Applies on iOS only; with the default true, content is kept inside the device's safe
            // area.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, useSafeArea);

            // Every flag that asks for the connectivity status leads to the same button; hiding
            // the connectivity wins over all of them.
            var addConnectivityStatus = useDefaultToolbarItems || initToolbarItems || showConnectivityStatus ||
                                        showConectivityStatus || showConnectionStatus ||
                                        addToolbarConnectivityStatus || addCloseConnectionToolbarItem;

            // Because useDefaultToolbarItems defaults to true, new SEContentPage() gets the
            // button; a page goes without it only with useDefaultToolbarItems: false and no other
            // flag set, or with hideConnectivity: true.
            if (addConnectivityStatus && !hideConnectivity)
            {

                // This handler is attached to a static event while a page built with default
                // toolbar items is shown. It does nothing while forced offline mode is on, so the lock icon
                // and the offline state are not overwritten by network changes.
                connectivityChangedHandler = (s, e) =>
                {
                    if (e != null && !QueueManager.IsForcedOfflineModeOn())
                    {
                        HandleOfflineStatus(e.NetworkAccess == NetworkAccess.Internet);
                        HandleToolbarIcon(e.NetworkAccess == NetworkAccess.Internet);
                    }
                };

                if (!GlobalSettings.Instance.IsTerminalModeOn)
                {
                    // Starts with an empty icon; OnAppearing sets the real one through
                    // HandleToolbarIcon.
                    toolbarItemConnectivityStatus = new ToolbarItem
                    {
                        IconImageSource = ""
                    };

                    // Refreshes the badge when a property named Icon changes; OnAppearing also
                    // refreshes it directly.
                    toolbarItemConnectivityStatus.PropertyChanged += (sender, eventArgs) =>
                    {
                        if (eventArgs.PropertyName == "Icon")
                            UpdateToolbarQueueItemCount();

                    };

                    // The click picks one of three dialogs by state: forced offline offers going
                    // online, online offers forced offline mode, and offline offers staying
                    // offline. Each handler is added to the shared AlertDialogOptionSelected event
                    // and removes itself when called, so it answers a single dialog.
                    toolbarItemConnectivityStatus.Clicked += (sender, e) =>
                        {
                            if (isToolbarEnabled)
                            {
                                if (QueueManager.IsForcedOfflineModeOn())
                                {
                                    DependencyService.Get<IMessageHelper>().AlertDialogOptionSelected += Handle_ForceOfflineInfoDialog;
                                    DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("offline_dialog_go_online_title"), Localize.GetString("offline_dialog_go_online_msg"), "Ok", Localize.GetString("Cancel"));
                                }
                                else
                                {
                                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                                    {
                                        DependencyService.Get<IMessageHelper>().AlertDialogOptionSelected += Handle_GoToForcedOfflineModeDialog;
                                        DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("you_are_online_hint"), Localize.GetString("offline_dialog_set_force_offline_msg"), Localize.GetString("offline_dialog_set_force_offline_button"), Localize.GetString("Cancel"));
                                    }
                                    else
                                    {
                                        DependencyService.Get<IMessageHelper>().AlertDialogOptionSelected += Handle_StayOfflineDialog;
                                        // This dialog has only a title and no message text.
                                        DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("you_are_offline_hint"), "", Localize.GetString("offline_dialog_stay_offline"), Localize.GetString("Cancel"));
                                    }
                                }
                            }
                        };

                    ToolbarItems.Add(toolbarItemConnectivityStatus);
                }
            }
        }

        /// <summary>
        /// Does something only when Content is a Grid. An empty row list first gets a star row so
        /// the existing content keeps filling the page. An Auto row is then appended and the bar
        /// placed in column 0 of it. For example, a grid with two rows gets a third Auto row, and
        /// the bar goes in row index 2.
        /// </summary>
        private void InitializeBottomBar()
        {
            if (bottomBar == null)
            {
                bottomBar = new BottomBarContentView();
                var grid = Content as Grid;
                if (grid != null)
                {
                    if (!grid.RowDefinitions.Any())
                    {
                        grid.RowDefinitions.Add(new RowDefinition
                        {
                            Height = new GridLength(100.0, GridUnitType.Star)
                        });
                    }
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = new GridLength(0.0, GridUnitType.Auto)
                    });
                    grid.Children.Add(bottomBar, 0, grid.RowDefinitions.Count - 1);
                    // Moves the bar to the back of the child order, so any existing child spanning
                    // that row draws above it.
                    grid.LowerChild(bottomBar);
                }
            }
        }

        /// <summary>
        /// Breadth-first walk that runs once. Elements with a Children property, found by
        /// reflection, have their children queued. ScrollViews and elements without Children follow
        /// their single Content property instead. EntryContentViews are collected and not searched
        /// further.
        /// </summary>
        private void FindCustomElements()
        {
            if (mandatoryFields != null)
                return;

            mandatoryFields = new List<EntryContentView>();

            var queue = new Queue<Element>();
            queue.Enqueue(Content);

            while (queue.Any())
            {
                var current = queue.Dequeue();

                var grid = current as OverlayGrid;
                if (grid != null)
                {
                    // Every OverlayGrid met is passed on, in breadth-first order, so the last one
                    // found is the one passed most recently.
                    EntryContentView.SetOverlayParent(grid);
                }

                var mandatoryContentView = current as EntryContentView;
                if (mandatoryContentView != null)
                {
                    mandatoryFields.Add(mandatoryContentView);
                }
                else
                {
                    var property = current.GetType().GetProperties().FirstOrDefault(p => p.Name == "Children");
                    if (!(current is ScrollView) && property != null)
                    {
                        // When the Children value is not an IEnumerable<View>, nothing beneath
                        // that element is visited.
                        var childrenView = property.GetValue(current, null) as IEnumerable<View>;
                        if (childrenView != null)
                        {
                            foreach (var child in childrenView)
                            {
                                queue.Enqueue(child);
                            }
                        }
                    }
                    else
                    {
                        // Only the first ScrollView reached is kept, which is the shallowest one
                        // in the tree; the local variable shadows the field, so the field is set
                        // through this.scrollView.
                        if (scrollView == null)
                        {
                            var scrollView = current as ScrollView;
                            if (scrollView != null)
                            {
                                this.scrollView = scrollView;
                            }
                        }

                        // Elements with neither Children nor Content, such as plain controls, end
                        // the walk down that branch.
                        property = current.GetType().GetProperties().FirstOrDefault(p => p.Name == "Content");
                        if (property != null)
                        {
                            var child = property.GetValue(current, null) as View;
                            if (child != null)
                            {
                                queue.Enqueue(child);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Answer to the go-online dialog. Removing the handler first keeps the next dialog on the
        /// shared service from calling it again.
        /// </summary>
        private void Handle_ForceOfflineInfoDialog(object sender, bool positiveSelection)
        {
            BeforeForceOfflineInfoDialog?.Invoke(sender, positiveSelection);

            DependencyService.Get<IMessageHelper>().AlertDialogOptionSelected -= Handle_ForceOfflineInfoDialog;

            if (positiveSelection)
            {
                // The flag must be cleared before the refresh below, or HandleToolbarIcon would
                // keep the lock icon and the connectivity handler would keep ignoring changes.
                // HandleOfflineStatus may then show the queue dialog if the page was marked
                // offline.
                QueueManager.SetForcedOfflineMode(false);
                HandleOfflineStatus(Connectivity.NetworkAccess == NetworkAccess.Internet);
                HandleToolbarIcon(Connectivity.NetworkAccess == NetworkAccess.Internet);
            }
        }

        /// <summary>
        /// On a positive answer the page logs the switch and pushes a modal AuthPage that downloads
        /// data. OnDownloadFinished then closes the modal and enters forced offline mode only if
        /// the download succeeded, so a failed download leaves the page online.
        /// </summary>
        private void Handle_GoToForcedOfflineModeDialog(object sender, bool goToForceOfflineMode)
        {
            BeforeGoToForcedOfflineMode?.Invoke(sender, goToForceOfflineMode);

            DependencyService.Get<IMessageHelper>().AlertDialogOptionSelected -= Handle_GoToForcedOfflineModeDialog;

            if (goToForceOfflineMode)
            {
                SentryService.LogOfflineMode();
                #pragma warning disable CS4014
                // The task is not awaited, so this method returns before the modal is shown; the
                // CS4014 warning is silenced for that.
                Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    var authPage = new AuthPage(null, OnDownloadFinished);
                    await Navigation.PushModalAsync(authPage);
                    await authPage.StartDownload(true).ConfigureAwait(false);
                });
                #pragma warning restore
            }
        }

        /// <summary>
        /// Callback passed to AuthPage. The pop and the mode change run on the main thread,
        /// whatever thread the callback arrives on.
        /// </summary>
        private void OnDownloadFinished(bool success)
        {
            #pragma warning disable CS4014
            Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Navigation.PopModalAsync();
                if (success)
                {
                    ForceOfflineMode();
                }
            });
            #pragma warning restore
        }

        /// <summary>
        /// Staying offline turns on forced offline mode and sets WasOffline. The icon becomes the
        /// lock because HandleToolbarIcon checks the forced flag before the passed value.
        /// </summary>
        private void Handle_StayOfflineDialog(object sender, bool stayOfflineSelected)
        {
            DependencyService.Get<IMessageHelper>().AlertDialogOptionSelected -= Handle_StayOfflineDialog;

            if (stayOfflineSelected)
            {
                QueueManager.SetForcedOfflineMode(true);
                GlobalSettings.Instance.WasOffline = true;
                HandleToolbarIcon(false);
            }
        }

        /// <summary>
        /// Runs on every size change; FindCustomElements returns at once after its first run, so
        /// the walk happens only once.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (handleMandatoryFields)
            {
                FindCustomElements();
            }
        }

        /// <summary>
        /// The icon and badge are refreshed on each appearance because the state may have changed
        /// while another page was on top. Removing before adding keeps a single subscription if
        /// OnAppearing runs twice without OnDisappearing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            HandleToolbarIcon(Connectivity.NetworkAccess == NetworkAccess.Internet);

            UpdateToolbarQueueItemCount();

            if (connectivityChangedHandler != null)
            {
                Connectivity.ConnectivityChanged -= connectivityChangedHandler;
                Connectivity.ConnectivityChanged += connectivityChangedHandler;
            }
        }

        /// <summary>
        /// Detaching keeps a hidden page from reacting to network changes, and keeps the static
        /// event from holding a reference to the page.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (connectivityChangedHandler != null)
            {
                Connectivity.ConnectivityChanged -= connectivityChangedHandler;
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// A zero count gives empty badge text. For example, three pending items show "3" in white
        /// on red.
        /// </summary>
        private void UpdateToolbarQueueItemCount()
        {
            if (toolbarItemConnectivityStatus != null)
            {
                var queueCount = QueueManager.GetNotUploadedQueueItems().Count();
                var toolbarItemText = queueCount > 0 ? queueCount.ToString() : string.Empty;
                DependencyService.Get<Interfaces.IToolbarItemBadgeHelper>().SetBadgeText(this, toolbarItemConnectivityStatus, toolbarItemText, Color.Red, Color.White);
            }
        }

        /// <summary>
        /// Despite its name, it refreshes every SEContentPage in the detail page's navigation
        /// stack, not only the top one. It does nothing unless MainPage is a FlyoutPage, and modal
        /// pages are not visited.
        /// </summary>
        public static void UpdateToolbarQueueItemCountFromTopPage()
        {
            if (Application.Current.MainPage is FlyoutPage flyoutPage)
            {
                Page currentDetailPage = flyoutPage.Detail;

                if (currentDetailPage != null)
                {
                    var navigationStack = currentDetailPage.Navigation.NavigationStack;

                    if (navigationStack != null)
                    {
                        foreach (var oPage in navigationStack)
                        {
                            if (oPage is SEContentPage toolbarAvailablePage)
                            {
                                toolbarAvailablePage.UpdateToolbarQueueItemCount();
                            }
                        }
                    }
                }
            }
        }

        protected void EnableQueueMessage(bool enable = true)
        {
            this.showQueueMessage = enable;
        }

        /// <summary>
        /// Tracks transitions through WasOffline. A page that is offline and not yet marked gets
        /// marked. Coming back online while marked and with pending items shows a dialog: Ok opens
        /// QueueItemListPage unless this page is already one, and the other button forces offline
        /// mode. For example, going offline sets WasOffline; returning with 2 items shows "2 …" and
        /// clears the flag.
        /// </summary>
        private void HandleOfflineStatus(bool isConnected)
        {
            //we went online
            if (GlobalSettings.Instance.WasOffline && isConnected && !isCurrentlyDialogPresented)
            {
                var queueCount = QueueManager.GetNotUploadedQueueItems().Count();
                if (queueCount > 0)
                {
                    //show dialog
                    DependencyService.Get<IMessageHelper>().DisplayAlert("Info", $"{queueCount} {Localize.GetString("queue_info_dialog_elements_in_queue")}", "Ok", Localize.GetString("offline_dialog_stay_offline"), async (s, posAction) =>
                    {
                        if (posAction == true)
                        {
                            if (!(this is QueueItemListPage))
                            {
                                await Navigation.PushAsync(new QueueItemListPage());
                            }
                        }
                        else
                        {
                            ForceOfflineMode();
                        }
                    });
                }
                // Cleared whether or not items were pending, and before the user answers; choosing
                // to stay offline sets it again through ForceOfflineMode.
                GlobalSettings.Instance.WasOffline = false;
            }
            else if (!GlobalSettings.Instance.WasOffline && !isConnected)
            {
                GlobalSettings.Instance.WasOffline = true;
            }
        }

        /// <summary>
        /// Sets the lock icon directly instead of through HandleToolbarIcon; it also sets the
        /// forced-offline flag and WasOffline, which the connectivity handler then respects.
        /// </summary>
        private void ForceOfflineMode()
        {
            if (toolbarItemConnectivityStatus != null)
            {
                toolbarItemConnectivityStatus.IconImageSource = "ic_wifi_lock_white_24dp.png";
            }
            QueueManager.SetForcedOfflineMode(true);
            GlobalSettings.Instance.WasOffline = true;
        }



        /// <summary>
        /// Icon priority: the lock when forced offline mode is on, otherwise the cloud when
        /// connected and the crossed-out cloud when not.
        /// </summary>
        private void HandleToolbarIcon(bool isConnected)
        {
            if (toolbarItemConnectivityStatus != null)
            {
                if (QueueManager.IsForcedOfflineModeOn())
                {
                    toolbarItemConnectivityStatus.IconImageSource = "ic_wifi_lock_white_24dp.png";
                    return;
                }
                toolbarItemConnectivityStatus.IconImageSource = isConnected ? "ic_cloud_queue_white_24dp.png" : "ic_cloud_off_white_24dp.png";
            }
        }

        /// <summary>
        /// Scroll to an specific element inside of a scrollview
        /// </summary>
        /// <param name="scrollViewParam">The scrollview</param>
        /// <param name="element">Target element</param>
        #pragma warning disable CS4014
        protected void ScrollToElement(ScrollView scrollViewParam, Element element)
        {
            // Scrolling runs on the main thread in a task that is not awaited, so this method
            // returns before the scroll ends.
            if (scrollViewParam == null || element == null) return;
            
            Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    // Yields in order to allow VisualElement.Height and VisualElement.Width to not equal -1 
                    await Task.Yield();
                    await scrollViewParam.ScrollToAsync(element, ScrollToPosition.Start, true);

                }
                catch (ArgumentException ex)
                {
                    // An ArgumentException from scrolling is only logged, and the caller is not
                    // told of it.
                    Logger.WriteLine(ex.Message);
                }
            });
        }
        #pragma warning restore CS4014

        /// <summary>
        /// Analyzes all EntryContentView's yields true if valid.
        /// </summary>
        /// <param name="otherScrollView">Reference to other ScrollView. If null, standard scrollview is used.</param>
        protected bool AreMandatoryFieldsValid(ScrollView otherScrollView = null)
        {
            // A ScrollView passed in takes the place of the one found during the walk; both may be
            // null, and then there is no scrolling.
            var activeScrollView = otherScrollView != null ? otherScrollView : scrollView;
            Element firstElementWithError = null;
            
            if (mandatoryFields != null)
            {
                foreach (var mandatoryField in mandatoryFields)
                {
                    // ValidateEntry is called first in the condition, so every field is validated
                    // even after an error is found, while only the first invalid field is recorded
                    // and shows a toast.
                    if (!mandatoryField.ValidateEntry() && firstElementWithError == null)
                    {
                        firstElementWithError = mandatoryField;
                        DependencyService.Get<IMessageHelper>().DisplayToast(string.IsNullOrWhiteSpace(customInvalidEntryMessage) ? Localize.GetString("terminal_mode_suggestion_missing_input_hint") : customInvalidEntryMessage);
                    }
                }

                // Scrolling to the first invalid field happens only on Android.
                if (activeScrollView != null && firstElementWithError != null && Device.RuntimePlatform == Device.Android)
                {
                    ScrollToElement(activeScrollView, firstElementWithError);
                }
            }
            // Returns true when mandatoryFields is still null, which happens before the first size
            // allocation or when handleMandatoryFields is false.
            return firstElementWithError == null;
        }

        /// <summary>
        /// Replaces the toast text used by AreMandatoryFieldsValid until ResetInvalidEntryMessage
        /// is called.
        /// </summary>
        public void SetInvalidEntryMessage(string message)
        {
            customInvalidEntryMessage = message;
        }

        public void ResetInvalidEntryMessage()
        {
            customInvalidEntryMessage = null;
        }

        /// <summary>
        /// The item stays in its field after removal, so icon and badge updates still set values on
        /// it.
        /// </summary>
        protected void HideConnectivityStatusToolbarItem()
        {
            if (toolbarItemConnectivityStatus != null)
            {
                ToolbarItems.Remove(toolbarItemConnectivityStatus);
            }
        }

        /// <summary>
        /// Gates only clicks on the connectivity button; icon and badge updates go on either way.
        /// </summary>
        protected void EnableToolbar(bool enable = true)
        {
            isToolbarEnabled = enable;
        }

    }
}
