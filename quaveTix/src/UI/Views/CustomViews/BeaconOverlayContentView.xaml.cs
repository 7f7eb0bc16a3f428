/*
 * A content view that lays itself over a parent layout, runs a beacon scan through a locator taken
 * from the dependency service, and lists the beacons it finds in a view model bound to the XAML.
 * The locator pushes scan results and region changes back through the two observer methods, which
 * filter the list by link state or relation type depending on the constructor used. Tapping a
 * beacon pauses scanning and then, by mode, opens the linked object on the module page, offers a
 * link, edit or delete dialog that writes to Realm and the backend, or resolves an object id for
 * the caller. Show must be called after construction to start scanning, and Close detaches the
 * observer and hides the view. The dialog flag and the currently selected beacon are state shared
 * between the tap handler, the dialog callbacks and the create and delete paths.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Realms;
using quaveTix.Core;
using quaveTix.Interfaces.Beacon;
using quaveTix.Manager.Api.Response;
using quaveTix.Manager.data;
using quaveTix.UI.Helper;
using quaveTix.UI.ViewModel.Beacon;
using quaveTix.UI.ViewModel.Relations;
using quaveTix.UI.Views.SysConfig;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.CustomViews
{
    // This view can be used in two different scenarios:
    // (1) Direct Beacon Linking (search for a beacon -> if found open relation selection dialog)
    // (2) Backend-Driven Beacon Linking (starts as Read-Only mode and listens to changes in the db from the backend and updates the view)

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BeaconOverlayContentView : ContentView, IBeaconObserver
    {
        /// <summary>
        /// Invoked after the overlay hides itself; the returned task is not awaited.
        /// </summary>
        private readonly Func<Task<bool>> closeCallback;
        /// <summary>
        /// Set only by the relation-type constructor; receives the object id resolved for a tapped
        /// beacon.
        /// </summary>
        private readonly Func<string, Task> objectSelectedCallback;
        /// <summary>
        /// Set only by the relation-handling constructor; invoked after a successful backend update
        /// or delete and before all beacons are fetched again.
        /// </summary>
        private readonly Action realmRefreshCallback;

        private readonly Layout<View> parentView;
        private readonly IBeaconLocator beaconLocator;
        private readonly BeaconOverlayViewModel viewModel;
        private readonly RelationHelper relationHelper;
        private readonly InfoOverlayView infoOverlayView;
        private readonly Grid gridContainerLoadingView;

        /// <summary>
        /// Set when the link dialog reports it is presented and cleared as soon as any choice comes
        /// back; taps are ignored in between so a second dialog cannot open.
        /// </summary>
        private bool dialogIsAlreadyVisible;
        /// <summary>
        /// The beacon that CreateRelation and HandleDelete look up in Realm. Both dereference it,
        /// so it must be set from a dialog choice before they run; cancel and SelectionFinished
        /// clear it.
        /// </summary>
        private SamBeacon currentSelectedBeacon;

        /// <summary>
        /// True: tapping opens the link dialog and results carry link state. False: results are
        /// filtered by relationType and a tap resolves an object id.
        /// </summary>
        private readonly bool isRelationHandlingMode;
        private readonly string relationType;

        /// <summary>
        /// Shared setup run before either public constructor's body. The view attaches to the
        /// locator here, so scan callbacks can arrive before Show, and it mounts itself into the
        /// parent's children.
        /// </summary>
        private BeaconOverlayContentView(Layout<View> parent, Func<Task<bool>> closeCallback)
        {
            InitializeComponent();

            beaconLocator = DependencyService.Get<IBeaconLocator>();
            beaconLocator.Attach(this);

            viewModel = new BeaconOverlayViewModel();
            BindingContext = viewModel;

            parentView = parent;
            parentView.Children.Add(this);

            this.closeCallback = closeCallback;

            // Ending a selection resumes scanning, and a chosen relation is passed to
            // CreateRelation for the beacon held in currentSelectedBeacon.
            relationHelper = new RelationHelper
            {
                SelectionFinishedCallback = SelectionFinished,
                CreateRelationCallback = CreateRelation
            };

            infoOverlayView = new InfoOverlayView();
            infoOverlayView.ViewModel.InfoText = BaseRelationViewModel.StandardLoadingMsg;
            // Created once and reused: SetLoadingView attaches it to GridRoot and detaches it
            // again. It ignores input until shown.
            gridContainerLoadingView = new Grid {InputTransparent = true};

            BadgeButtonFilter.SetTapCallback(OnBeaconFilterMenuClicked);

            // When the view model hides the "all" UUID option, the filter badge starts with a
            // checkmark.
            if (!viewModel.IsUuidFilterAllOptionVisible)
            {
                BadgeButtonFilter.BadgeText = viewModel.UnicodeCheckmark;
            }
        }

        /// <summary>
        /// Direct linking: type is passed to the backend filter for scan results and to the object
        /// id lookup on tap.
        /// </summary>
        public BeaconOverlayContentView(Layout<View> parent, Func<Task<bool>> closeCallback, Func<string, Task> objectSelected, string type) : this(parent, closeCallback)
        {
            isRelationHandlingMode = false;
            relationType = type;
            objectSelectedCallback = objectSelected;
        }

        /// <summary>
        /// Relation handling: taps open the link dialog, and successful changes are reported
        /// through realmObjectsRefreshed.
        /// </summary>
        public BeaconOverlayContentView(Layout<View> parent, Func<Task<bool>> closeCallback, Action realmObjectsRefreshed) : this(parent, closeCallback)
        {
            isRelationHandlingMode = true;
            realmRefreshCallback = realmObjectsRefreshed;
        }

        /// <summary>
        /// Lets both this view and its parent receive input again, since closing made them
        /// input-transparent, then requests beacons from the locator.
        /// </summary>
        public async Task Show()
        {
            InputTransparent = false;
            parentView.InputTransparent = false;
            IsVisible = true;
            viewModel.IsScanning = true;

            if (!isRelationHandlingMode)
            {
                // Only the direct-linking path needs local beacons first; if none exist and the
                // fetch fails, the error dialog is awaited and no beacons are requested.
                if (!await InitRealmBeacons())
                {
                    return;
                }
            }

            beaconLocator.GetAvailableBeacons();
        }

        /// <summary>
        /// Returns true when Realm already holds any RBeacon or the backend fetch succeeds.
        /// Otherwise it shows the backend message, or the not-found text when that message is
        /// blank, and returns false after the user dismisses it.
        /// </summary>
        private async Task<bool> InitRealmBeacons()
        {
            if (DBManager.GetInstance().All<RBeacon>().Any())
            {
                return true;
            }

            // Only fetch beacons if none are stored locally
            SamResponse response = await BeaconManager.Instance.GetAll();
            if (response.Success)
            {
                return true;
            }

            await ShowError(string.IsNullOrWhiteSpace(response.Message) ? BeaconOverlayViewModel.BeaconNotFoundInDbError : response.Message);
            return false;
        }

        /// <summary>
        /// The type menu is used only in read-only mode with the "all" option visible; every other
        /// case gets the region menu.
        /// </summary>
        private void OnBeaconFilterMenuClicked()
        {
            if (viewModel.IsReadOnlyModeEnabled && viewModel.IsUuidFilterAllOptionVisible)
            {
                OpenBackendDrivenFilterMenu();
            }
            else
            {
                OpenDirectLinkingFilterMenu();
            }
        }

        /// <summary>
        /// Only stores the chosen type; the list is refiltered when UpdateBeaconScanResult receives
        /// the next scan result.
        /// </summary>
        private void OpenBackendDrivenFilterMenu()
        {
            string[] buttons =
            {
                viewModel.LabelPlaces,
                viewModel.LabelInspectionObjects,
                viewModel.LabelInstructions
            };

            void Callback(string option)
            {
                // Cancel leaves the current filter, badge and text unchanged.
                if (option == viewModel.LabelCancel)
                {
                    return;
                }

                if (option == viewModel.LabelPlaces)
                {
                    viewModel.SelectedFilterType = BeaconOverlayViewModel.FilterType.Places;
                }
                else if (option == viewModel.LabelInspectionObjects)
                {
                    viewModel.SelectedFilterType = BeaconOverlayViewModel.FilterType.InspectionObjects;
                }
                else if (option == viewModel.LabelInstructions)
                {
                    viewModel.SelectedFilterType = BeaconOverlayViewModel.FilterType.Instructions;
                }
                else
                {
                    // Any other label, which here is the reset label, falls back to All.
                    viewModel.SelectedFilterType = BeaconOverlayViewModel.FilterType.All;
                }

                // Example: choosing the places label sets Places, shows the checkmark and puts
                // that label in the filter text, while reset clears the badge and sets empty text.
                BadgeButtonFilter.BadgeText = option == viewModel.LabelResetFilter ? null : viewModel.UnicodeCheckmark;
                viewModel.SelectedFilterText = viewModel.SelectedFilterType == BeaconOverlayViewModel.FilterType.All ? string.Empty : option;
            }

            DependencyService.Get<IMessageHelper>().DisplayActionSheet(viewModel.LabelSelectFilter, viewModel.LabelCancel, viewModel.LabelResetFilter, buttons, Callback);
        }

        /// <summary>
        /// Scanning pauses while the sheet is open. wasStopped is captured by the callback, so
        /// cancel resumes only a scan that this method paused.
        /// </summary>
        private void OpenDirectLinkingFilterMenu()
        {
            bool wasStopped = false;
            if (viewModel.IsScanning)
            {
                wasStopped = true;
                beaconLocator.StopTracking();
                viewModel.IsScanning = false;
                viewModel.PlayPauseIcon = "baseline_play_circle_outline_black_24";
            }

            void Callback(string selection)
            {
                if (selection.Equals(LocalizationPortableLib.Localize.GetString("Cancel")))
                {
                    // Restart previously stopped beacon tracking
                    if (wasStopped)
                    {
                        beaconLocator.ResumeTracking();
                        viewModel.PlayPauseIcon = "baseline_pause_circle_outline_black_24";
                        viewModel.IsScanning = true;
                    }

                    return;
                }

                // Clearing the list and region text keeps beacons from the previous region from
                // showing until the new region reports.
                viewModel.BeaconList = new List<SamBeacon>(); // reset filtered list
                viewModel.RegionState = string.Empty;

                viewModel.SelectedFilterText = selection;
                beaconLocator.SetRegion(selection);
                beaconLocator.ResumeTracking();
                viewModel.PlayPauseIcon = "baseline_pause_circle_outline_black_24";
                viewModel.IsScanning = true;
            }

            // These labels are passed to SetRegion exactly as shown.
            string[] buttons = {"iBeacon / Estimote", "Onyx", "Beaconic", "Roximity"};
            DependencyService.Get<IMessageHelper>().DisplayActionSheet(BeaconOverlayViewModel.BeaconRegionSelectionTitle, LocalizationPortableLib.Localize.GetString("Cancel"), null, buttons, Callback);
        }

        /// <summary>
        /// The icon always shows the next action: play while paused, pause while scanning.
        /// </summary>
        private void OnPauseResumeScanClicked(object sender, EventArgs e)
        {
            if (viewModel.IsScanning)
            {
                beaconLocator.StopTracking();
                viewModel.PlayPauseIcon = "baseline_play_circle_outline_black_24";
                viewModel.IsScanning = false;
            }
            else
            {
                beaconLocator.ResumeTracking();
                viewModel.PlayPauseIcon = "baseline_pause_circle_outline_black_24";
                viewModel.IsScanning = true;
            }
        }

        /// <summary>
        /// Detaching stops further scan and region callbacks to this view before it hides.
        /// </summary>
        private void CloseButton_OnClicked(object sender, EventArgs e)
        {
            beaconLocator.Detach(this);
            viewModel.IsScanning = false;
            InputTransparent = true;
            parentView.InputTransparent = true;
            IsVisible = false;
            closeCallback?.Invoke();
        }
        
        /// <summary>
        /// Reuses the click handler, which does not read its sender or args, so nulls are fine.
        /// </summary>
        public void Close()
        {
            CloseButton_OnClicked(null, null);
        }
        
        // beacon found
        public void UpdateBeaconScanResult(bool success, object value)
        {
            // A failure is only logged; if value is still a list, it is displayed anyway.
            if (!success)
            {
                Logger.WriteLine($"Error {value}");
            }

            // Values that are not a beacon list leave the current list unchanged.
            if (value is IList<SamBeacon> results)
            {
                Logger.WriteLine($"Found {results.Count} beacons");

                if (viewModel.IsReadOnlyModeEnabled)
                {
                    if (viewModel.IsUuidFilterAllOptionVisible)
                    {
                        string selectedFilterType = null;

                        // FilterType.All keeps selectedFilterType null, which matches the
                        // unfiltered call in the else branch.
                        switch (viewModel.SelectedFilterType)
                        {
                            case BeaconOverlayViewModel.FilterType.Places:
                                selectedFilterType = "Place";
                                break;
                            case BeaconOverlayViewModel.FilterType.InspectionObjects:
                                selectedFilterType = "Inventory";
                                break;
                            case BeaconOverlayViewModel.FilterType.Instructions:
                                selectedFilterType = "training";
                                break;
                        }

                        viewModel.BeaconList = BeaconManager.Instance.FilterScannedBeaconsByLinked(results, selectedFilterType);
                    }
                    else
                    {
                        viewModel.BeaconList = BeaconManager.Instance.FilterScannedBeaconsByLinked(results, null);
                    }
                }
                else
                {
                    // Relation handling shows every scanned beacon with its link state; direct
                    // linking keeps only those that match relationType.
                    viewModel.BeaconList = isRelationHandlingMode ?
                        BeaconManager.Instance.UpdateScannedBeaconLinkState(results) :
                        BeaconManager.Instance.FilterScannedBeaconsByLinked(results, relationType);
                }
            }
        }

        // Entered or left region
        public void UpdateBeaconRegionState(bool enteredRegion, string identifier)
        {
            // The identifier is appended right after the colon with no space.
            if (enteredRegion)
            {
                viewModel.RegionState = "Entered Region:" + identifier;
                viewModel.RegionStateColor = Color.Green;
            }
            else
            {
                viewModel.RegionState = "Left Region:" + identifier;
                viewModel.RegionStateColor = Color.Orange;
            }
        }

        /// <summary>
        /// Ignores taps while the link dialog is open and items that are not SamBeacon. Every
        /// accepted tap pauses scanning, which SelectionFinished later resumes.
        /// </summary>
        private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (dialogIsAlreadyVisible || !(e.Item is SamBeacon beacon))
            {
                return;
            }

            if (viewModel.IsScanning)
            {
                beaconLocator.StopTracking();
                viewModel.IsScanning = false;
                viewModel.PlayPauseIcon = "baseline_play_circle_outline_black_24";
            }

            // Read-only mode is checked first, so it wins over either constructor's mode.
            if (viewModel.IsReadOnlyModeEnabled)
            {
                HandleRelationLink(beacon);
            }
            else if (isRelationHandlingMode)
            {
                ShowLinkingDialog(beacon);
            }
            else // Update relation type -> fire callback to set other object
            {
                // Not awaited. The loading overlay is shown, and after a 100 ms delay the object
                // id is resolved. The callback detaches and hides the view but does not invoke
                // closeCallback.
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    SetLoadingView(true);
                    await Task.Delay(100);
                    await BeaconManager.Instance.GetObjectIdBySamBeacon(beacon, relationType, async objectId =>
                    {
                        beaconLocator.Detach(this);

                        if (objectSelectedCallback != null)
                        {
                            await objectSelectedCallback.Invoke(objectId);
                        }

                        viewModel.IsScanning = false;
                        InputTransparent = true;
                        parentView.InputTransparent = true;
                        IsVisible = false;

                        SetLoadingView(false);
                    });
                });
            }
        }

        /// <summary>
        /// The title includes the current link label when the beacon is already linked. The delete
        /// option is offered only for linked beacons.
        /// </summary>
        private void ShowLinkingDialog(SamBeacon beacon)
        {
            string title = beacon.IsLinked ? beacon.LinkWithLabel + "\n" + BaseRelationViewModel.AlertTitleEditLink : BaseRelationViewModel.AlertTitleNewLink;
            string[] options = {BaseRelationViewModel.AlertOptionLinkWithPlace, BaseRelationViewModel.AlertOptionLinkWithInspectionObject};

            async Task Callback(string selection)
            {
                dialogIsAlreadyVisible = false;

                // An empty selection returns after clearing the flag and leaves
                // currentSelectedBeacon as it was.
                if (string.IsNullOrWhiteSpace(selection))
                {
                    return;
                }

                if (selection.Equals(BaseRelationViewModel.AlertCancel))
                {
                    currentSelectedBeacon = null;
                }
                else if (selection.Equals(BaseRelationViewModel.AlertOptionLinkWithPlace))
                {
                    currentSelectedBeacon = beacon;
                    relationHelper.HandlePlaceSelection(GridOverlayContainer);
                }
                else if (selection.Equals(BaseRelationViewModel.AlertOptionLinkWithInspectionObject))
                {
                    currentSelectedBeacon = beacon;
                    await relationHelper.HandleInspectionSelection(GridOverlayContainer);
                }
                else if (selection.Equals(BaseRelationViewModel.AlertOptionDeleteLink))
                {
                    currentSelectedBeacon = beacon;
                    await HandleDelete();
                }
            }

            // Marks the dialog as open only once the platform reports it is presented.
            void PresentedCallback(object dialog)
            {
                dialogIsAlreadyVisible = true;
            }

            DependencyService.Get<IMessageHelper>().DisplayActionSheet(title, BaseRelationViewModel.AlertCancel, beacon.IsLinked ? BaseRelationViewModel.AlertOptionDeleteLink : null, options, Callback, PresentedCallback);
        }

        /// <summary>
        /// msg 1 selects the create text, 2 the delete text, and any other value the standard text.
        /// Show adds the grid and overlay and hide removes both, so calls must come in pairs.
        /// </summary>
        private void SetLoadingView(bool show, int msg = 0)
        {
            infoOverlayView.ViewModel.InfoText = msg == 1 ? BaseRelationViewModel.CreateLoadingMsg : msg == 2 ? BaseRelationViewModel.DeleteLoadingMsg : BaseRelationViewModel.StandardLoadingMsg;

            if (show)
            {
                viewModel.IsBusy = true;
                gridContainerLoadingView.InputTransparent = false;
                GridRoot.Children.Add(gridContainerLoadingView);
                gridContainerLoadingView.Children.Add(infoOverlayView);
            }
            else
            {
                viewModel.IsBusy = false;
                gridContainerLoadingView.InputTransparent = true;
                GridRoot.Children.Remove(gridContainerLoadingView);
                gridContainerLoadingView.Children.Remove(infoOverlayView);
            }
        }

        /// <summary>
        /// Called by RelationHelper when a selection ends and by the OK button of the result
        /// alerts; it resumes the scan that the tap paused.
        /// </summary>
        private void SelectionFinished()
        {
            currentSelectedBeacon = null;
            beaconLocator?.ResumeTracking();
            viewModel.PlayPauseIcon = "baseline_pause_circle_outline_black_24";
            viewModel.IsScanning = true;
        }

        // realm & backend
        private async Task CreateRelation(string type, string relationId)
        {
            SetLoadingView(true, 1);
            var realmDB = DBManager.GetInstance();

            // Check if a realm beacon already exists. If it doesn't exist create one.
            RBeacon realmBeacon = realmDB.All<RBeacon>().FirstOrDefault(b => b.MajorAsInt == currentSelectedBeacon.Major && b.MinorAsInt == currentSelectedBeacon.Minor && b.Uuid.Equals(currentSelectedBeacon.Uuid, StringComparison.OrdinalIgnoreCase));
            string objectId = realmBeacon?.ObjectId;
            if (realmBeacon == null)
            {
                realmBeacon = new RBeacon
                {
                    Major = currentSelectedBeacon.Major.ToString(),
                    Minor = currentSelectedBeacon.Minor.ToString(),
                    MajorAsInt = (int)currentSelectedBeacon.Major,
                    MinorAsInt = (int)currentSelectedBeacon.Minor,
                    Uuid = currentSelectedBeacon.Uuid
                };

                // The id is read inside the write transaction, right after Add, so objectId holds
                // whatever the new object carries once it is added.
                await realmDB.WriteAsync(r =>
                {
                    r.Add(realmBeacon);
                    objectId = realmBeacon.ObjectId;
                });
            }

            SamResponse createResponse = await BeaconManager.Instance.Update(objectId, type, relationId);
            if (createResponse != null && createResponse.Success)
            {
                // Only refresh realm objects getter & inform listener (in case relation successfully updated)
                realmRefreshCallback?.Invoke();

                // Backend knows of linked objects but mobile app needs to fetch all again to update realm beacons
                SamResponse response = await BeaconManager.Instance.GetAll();
                // When the refetch fails, the method returns without the result alert, so
                // SelectionFinished is not called on this path.
                if (!response.Success)
                {
                    await ShowError(response.Message);
                    SetLoadingView(false);
                    return;
                }
            }

            // Success text, error text with the backend message, or the unknown-error text when
            // there is no response at all.
            var msg = createResponse != null
                ? (createResponse.Success
                    ? BaseRelationViewModel.AlertCreateSuccess
                    : $"{BaseRelationViewModel.AlertCreateError} {createResponse.Message}")
                : BaseRelationViewModel.AlertUnknownError;

            // "Try again" is offered only for a response that exists and failed.
            var option = createResponse != null && !createResponse.Success ? BaseRelationViewModel.AlertOptionTryAgain : null;
            // "Place" gets the place title; every other type gets the inspection-object title.
            var title = type.Equals("Place") ? BaseRelationViewModel.AlertOptionLinkWithPlace : BaseRelationViewModel.AlertOptionLinkWithInspectionObject;

            TaskCompletionSource<bool> tcsRequestDialog = new TaskCompletionSource<bool>();
            // pos true is the OK button. The completion source is set before any retry starts, so
            // this call's wait ends without waiting for the retry.
            DependencyService.Get<IMessageHelper>().DisplayAlert(title, msg, "Ok", option, async (o, pos) =>
            {
                if (pos)
                {
                    SelectionFinished();
                    tcsRequestDialog.SetResult(true);
                }
                else
                {
                    tcsRequestDialog.SetResult(true);
                    await CreateRelation(type, relationId);
                }
            });
            await tcsRequestDialog.Task;
            SetLoadingView(false);
        }

        /// <summary>
        /// Uses the same Realm lookup as CreateRelation. Unlike it, this method hides the loading
        /// view before the alert and does not await the alert; "try again" calls it again.
        /// </summary>
        private async Task HandleDelete()
        {
            SetLoadingView(true, 2);
            var realmDB = DBManager.GetInstance();

            RBeacon realmBeacon = realmDB.All<RBeacon>().FirstOrDefault(b => b.MajorAsInt == currentSelectedBeacon.Major && b.MinorAsInt == currentSelectedBeacon.Minor && b.Uuid.Equals(currentSelectedBeacon.Uuid, StringComparison.OrdinalIgnoreCase));

            // A beacon missing from Realm has no object id to unlink, so the error is shown and
            // the method returns.
            if (realmBeacon == null)
            {
                await ShowError(BeaconOverlayViewModel.BeaconNotFoundInDbError);
                SetLoadingView(false);
                return;
            }

            SamResponse deleteResponse = await BeaconManager.Instance.DeleteRelation(realmBeacon.ObjectId);
            if (deleteResponse != null && deleteResponse.Success)
            {
                // Only refresh realm objects getter & inform listener (in case relation deletion successful)
                realmRefreshCallback?.Invoke();

                // Backend knows of linked objects but mobile app needs to fetch all again to update realm beacons
                SamResponse response = await BeaconManager.Instance.GetAll();
                if (!response.Success)
                {
                    await ShowError(response.Message);
                    SetLoadingView(false);
                    return;
                }
            }
            SetLoadingView(false);

            var msg = deleteResponse != null
                ? (deleteResponse.Success
                    ? BaseRelationViewModel.AlertDeleteSuccess
                    : $"{BaseRelationViewModel.AlertDeleteError} {deleteResponse.Message}")
                : BaseRelationViewModel.AlertUnknownError;

            var option = deleteResponse != null && !deleteResponse.Success ? BaseRelationViewModel.AlertOptionTryAgain : null;
            DependencyService.Get<IMessageHelper>().DisplayAlert(BaseRelationViewModel.AlertOptionDeleteLink, msg, "Ok", option, async (o, pos) =>
            {
                if (pos)
                {
                    SelectionFinished();
                }
                else
                {
                    await HandleDelete();
                }
            });
        }

        /// <summary>
        /// Completes only when the dialog callback fires, so callers that await it are held until
        /// the user dismisses the error.
        /// </summary>
        private static async Task ShowError(string msg)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            DependencyService.Get<IMessageHelper>().DisplayAlert(LocalizationPortableLib.Localize.GetString("Error"), msg, "Ok", null, x =>
            {
                tcs.SetResult(true);
            });
            await tcs.Task;
        }

        /// <summary>
        /// Read-only mode changes both the tap handling and the filter menu chosen in
        /// OnBeaconFilterMenuClicked.
        /// </summary>
        public void EnableReadOnlyMode(bool enable = true)
        {
            viewModel.IsReadOnlyModeEnabled = enable;
        }
        
        /// <summary>
        /// Acts only when the main page is a FlyoutPage whose detail stack has a ModulePage at its
        /// root; otherwise the tap does nothing and scanning stays paused.
        /// </summary>
        private void HandleRelationLink(SamBeacon samBeacon)
        {
            if (!(Application.Current.MainPage is FlyoutPage flyoutPage) || !flyoutPage.Detail.Navigation.NavigationStack.Any() || !(flyoutPage.Detail.Navigation.NavigationStack.FirstOrDefault() is ModulePage modulePage))
            {
                return;
            }

            // first get the beacon from realm directly in the main thread and then do other stuff
            Realm realm = DBManager.GetInstance();
            // The Realm lookup runs before the dispatched work. It also skips stored beacons with
            // a null UUID.
            RBeacon beacon = realm.All<RBeacon>().FirstOrDefault(b => b.MajorAsInt == samBeacon.Major && b.MinorAsInt == samBeacon.Minor &&
                                                                      b.Uuid != null && b.Uuid.Equals(samBeacon.Uuid, StringComparison.OrdinalIgnoreCase));

            // Not awaited; any exception in the navigation or relation handling is only logged.
            MainThread.InvokeOnMainThreadAsync(async () =>
             {
                 try
                 {
                     Close(); // hide beacon overlay
                     // The flag is set before popping, so the module page skips its dashboard
                     // update when it appears.
                     ModulePage.SkipDashboardUpdate = true; // Skip module page's OnAppearing update to prevent flickering

                     // go back to module page
                     await Navigation.PopAsync();

                     // Stays null when no Realm beacon matched, and HandleScannedMobileRelation
                     // still receives that null.
                     RMobileRelation mobileRelation = null;
                     if (beacon != null)
                     {
                         // Lowercasing the type lets the "training" check below match however the
                         // stored type is cased.
                         mobileRelation = new RMobileRelation { RelationId = beacon.RelationId, RelationType = beacon.RelationType?.ToLower(), Description = beacon.RelationObjectTitle };
                     }

                     // Handle training link => load the beacon relation first
                     if (mobileRelation != null && mobileRelation.RelationType == "training")
                     {
                         await MobileRelationManager.Instance.LoadBeaconRelation(samBeacon.Uuid, samBeacon.Major, samBeacon.Minor);
                     }

                     // Handle mobile relation link -> open corresponding object
                     await modulePage.HandleScannedMobileRelation(mobileRelation);
                 }
                 catch (Exception e)
                 {
                     Logger.WriteLine(e.Message);
                 }
             });
        }
    }
}
