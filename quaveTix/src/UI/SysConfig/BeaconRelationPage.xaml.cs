/*
 * Shows a list of beacons with their link state and lets the user link a beacon to a place or an
 * inspection object, delete its link, filter the list, or open a beacon scan overlay.
 * InitRelationList fills the view model's BeaconRelationList and a SavedCompleteList snapshot, and
 * every filter is derived from that snapshot. Tapping a beacon opens an action sheet. A link
 * choice stores the beacon in currentSelectedBeacon and hands control to RelationHelper, which
 * calls back into CreateRelation and SelectionFinished. In read-only mode the scan overlay opens
 * on every appearance, and IsBusy stays true after loading.
 */
using quaveTix.UI.ViewModel.Relations;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.SysConfig
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BeaconRelationPage
    {
        /// <summary>
        /// Key handed to BottomBar.AddAsyncItem for the bottom-bar item that runs ScanClicked.
        /// </summary>
        const string ScanButton = "ic_search";

        /// <summary>
        /// Overlay grid that is added to GridRoot only while a load is shown; its InputTransparent
        /// flag is switched so it blocks touches only during loading.
        /// </summary>
        readonly Grid gridContainerLoadingView;
        readonly Views.CustomViews.InfoOverlayView infoOverlayView;
        readonly BeaconRelationViewModel viewModel;
        readonly Views.SysConfig.RelationHelper relationHelper;

        readonly ToolbarItem filterToolbarItem;
        /// <summary>
        /// Last applied filter option, cleared by every successful list load; choosing the option
        /// already in force is ignored.
        /// </summary>
        string currentFilter = string.Empty;
        /// <summary>
        /// Set to true by an action sheet's shown-callback and back to false by its result
        /// callback; while it is true, item taps and the filter button do nothing, so sheets cannot
        /// stack.
        /// </summary>
        bool dialogIsAlreadyVisible;

        Views.CustomViews.BeaconOverlayContentView beaconOverlayContentView;
        /// <summary>
        /// Set in SelectionStarted and read by CreateRelation for the ObjectId to update; cleared
        /// on cancel and in SelectionFinished, and an empty id is sent if it is null.
        /// </summary>
        Core.RBeacon currentSelectedBeacon;

        /// <summary>
        /// Only the first OnAppearing forces a remote load; later appearances read the local store
        /// first.
        /// </summary>
        bool firstAppearing = true;

        /// <summary>
        /// readOnlyMode picks the title and is passed to the view model, which reports it back
        /// through IsReadOnlyModeEnabled.
        /// </summary>
        public BeaconRelationPage(bool readOnlyMode = false) : base(false, false)
        {
            InitializeComponent();

            filterToolbarItem = new ToolbarItem
            {
                IconImageSource = "ic_filter_list_white.png",
                Command = new Command(ShowFilterOptions)
            };
            ToolbarItems.Add(filterToolbarItem);

            Title = readOnlyMode ? BeaconRelationViewModel.FindBeacons : BeaconRelationViewModel.PageTitle;

            gridContainerLoadingView = new Grid
            {
                InputTransparent = true
            };
            // Spans both rows so the loading overlay covers the whole of GridRoot once it is
            // added.
            gridContainerLoadingView.SetValue(Grid.RowSpanProperty, 2);

            infoOverlayView = new Views.CustomViews.InfoOverlayView();
            infoOverlayView.ViewModel.InfoText = BeaconRelationViewModel.StandardLoadingMsg;

            // The view model receives InitRelationList as a delegate in addition to the mode flag.
            viewModel = new BeaconRelationViewModel(readOnlyMode, InitRelationList);
            BindingContext = viewModel;

            // RelationHelper drives the place or inspection selection overlay and reports back
            // through these two callbacks.
            relationHelper = new Views.SysConfig.RelationHelper
            {
                SelectionFinishedCallback = SelectionFinished,
                CreateRelationCallback = CreateRelation
            };

            BottomBar.AddAsyncItem(ScanButton, ScanClicked);
        }

        /// <summary>
        /// The load runs before firstAppearing is cleared, so the first visit passes true and
        /// fetches remotely. In read-only mode the scan starts right after the list has loaded, on
        /// each appearance.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await InitRelationList(firstAppearing);
            firstAppearing = false;

            if (viewModel.IsReadOnlyModeEnabled)
            {
                await ScanClicked();
            }
        }

        /// <summary>
        /// In read-only mode the scan overlay is closed on leaving, because OnAppearing opens a
        /// fresh one next time.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (viewModel.IsReadOnlyModeEnabled)
            {
                beaconOverlayContentView?.Close();
            }

            base.OnDisappearing();
            Views.CustomViews.InspectionObjectSelectionContentView.Cleanup();
        }

        /// <summary>
        /// msg 1 selects the create text, 2 the delete text, and any other value the standard text.
        /// Because hiding passes the default 0, the text is reset to standard each time the overlay
        /// is hidden.
        /// </summary>
        void SetLoadingView(bool show, int msg = 0)
        {
            switch (msg)
            {
                case 1:
                    infoOverlayView.ViewModel.InfoText = BeaconRelationViewModel.CreateLoadingMsg;
                    break;
                case 2:
                    infoOverlayView.ViewModel.InfoText = BeaconRelationViewModel.DeleteLoadingMsg;
                    break;
                default:
                    infoOverlayView.ViewModel.InfoText = BeaconRelationViewModel.StandardLoadingMsg;
                    break;
            }

            if (show)
            {
                viewModel.IsBusy = true;
                gridContainerLoadingView.InputTransparent = false;
                GridRoot.Children.Add(gridContainerLoadingView);
                gridContainerLoadingView.Children.Add(infoOverlayView);
            }
            else
            {
                // In read-only mode IsBusy stays true after loading, which keeps ShowFilterOptions
                // from opening there.
                viewModel.IsBusy = viewModel.IsReadOnlyModeEnabled;
                gridContainerLoadingView.InputTransparent = true;
                GridRoot.Children.Remove(gridContainerLoadingView);
                gridContainerLoadingView.Children.Remove(infoOverlayView);
            }
        }

        /// <summary>
        /// With loadRemote false the local store is read first, and a remote fetch happens only if
        /// it is empty. For example, a later appearance with 0 local beacons still triggers GetAll.
        /// After a successful remote call the list is read back from the local store rather than
        /// from the response.
        /// </summary>
        async Task InitRelationList(bool loadRemote)
        {
            SetLoadingView(true);

            if (!loadRemote)
            {
                viewModel.BeaconRelationList = Manager.data.BeaconManager.Instance.GetAllFromRealm();
            }

            if (loadRemote || !viewModel.BeaconRelationList.Any())
            {
                var response = await Manager.data.BeaconManager.Instance.GetAll();

                // On failure the list is emptied while SavedCompleteList and currentFilter keep
                // their old values. The task completes only after the error alert is dismissed.
                if (!response.Success)
                {
                    viewModel.BeaconRelationList = new List<Core.RBeacon>();
                    viewModel.IsRefreshing = false;
                    SetLoadingView(false);

                    await DisplayMessage(response.Message, false);
                    return;
                }

                viewModel.BeaconRelationList = Manager.data.BeaconManager.Instance.GetAllFromRealm();
            }

            // ToList takes a separate copy, so narrowing BeaconRelationList with a filter never
            // shrinks the snapshot the filters are built from.
            viewModel.SavedCompleteList = viewModel.BeaconRelationList.ToList();
            UpdateLinkColors();

            // Clearing the filter lets any option, reset included, be applied after a reload; the
            // badge is not changed here.
            currentFilter = string.Empty;
            viewModel.IsRefreshing = false;
            SetLoadingView(false);
        }

        /// <summary>
        /// Colours each beacon in the current list: SeaGreen when linked and Tomato when not. It
        /// runs right after a load, when that list is the full set.
        /// </summary>
        void UpdateLinkColors()
        {
            foreach (var beacon in viewModel.BeaconRelationList)
            {
                Helper.Logger.WriteLine($"IsLinked: {beacon.IsLinked}");
                beacon.LinkedIconColor = beacon.IsLinked ? Color.SeaGreen : Color.Tomato;
            }
        }

        /// <summary>
        /// Nothing happens unless the permission check passes. The first lambda runs when the
        /// overlay closes: in edit mode it brings back the navigation bar and reloads from the
        /// local store, and in both modes it restores the filter button. The second lambda empties
        /// the list.
        /// </summary>
        async Task ScanClicked()
        {
            if (await Manager.PermissionManager.Instance.CheckConditionsForBeaconScan())
            {
                beaconOverlayContentView = new Views.CustomViews.BeaconOverlayContentView(GridOverlayContainer,
                    async () =>
                    {
                        if (!viewModel.IsReadOnlyModeEnabled)
                        {
                            NavigationPage.SetHasNavigationBar(this, true);
                            await InitRelationList(false);
                        }

                        if (!ToolbarItems.Contains(filterToolbarItem))
                        {
                            ToolbarItems.Add(filterToolbarItem);
                        }

                        return await Task.FromResult(true);
                    },
                    () =>
                    {
                        viewModel.BeaconRelationList = new List<Core.RBeacon>();
                    });

                // The filter button is hidden while the scan overlay is open and restored by the
                // close callback.
                if (ToolbarItems.Contains(filterToolbarItem))
                {
                    ToolbarItems.Remove(filterToolbarItem);
                }

                beaconOverlayContentView.EnableReadOnlyMode(viewModel.IsReadOnlyModeEnabled);

                await beaconOverlayContentView.Show();
                // After Show completes, the navigation bar is visible only in read-only mode; in
                // edit mode the close callback brings it back.
                NavigationPage.SetHasNavigationBar(this, viewModel.IsReadOnlyModeEnabled);
            }
        }

        /// <summary>
        /// Taps on anything that is not an RBeacon are ignored.
        /// </summary>
        void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!(e.Item is Core.RBeacon beacon))
            {
                return;
            }

            HandleLinkingOptions(beacon);
        }

        /// <summary>
        /// Returns early while another sheet is open. The title includes the linked object's title
        /// when the beacon is linked, and the delete option is passed only then, otherwise null.
        /// The last callback marks the sheet as visible once it is shown.
        /// </summary>
        void HandleLinkingOptions(Core.RBeacon beacon)
        {
            if (dialogIsAlreadyVisible)
            {
                return;
            }

            var title = beacon.IsLinked ? beacon.RelationObjectTitleChecked + "\n" + BeaconRelationViewModel.AlertTitleEditLink : BeaconRelationViewModel.AlertTitleNewLink;
            string[] buttons = { BeaconRelationViewModel.AlertOptionLinkWithPlace, BeaconRelationViewModel.AlertOptionLinkWithInspectionObject };
            var deleteButton = beacon.IsLinked ? BeaconRelationViewModel.AlertOptionDeleteLink : null;

            DependencyService.Get<Core.IMessageHelper>().DisplayActionSheet(title, BeaconRelationViewModel.AlertCancel, deleteButton, buttons, async selection =>
            {
                dialogIsAlreadyVisible = false;

                // A blank result returns without touching currentSelectedBeacon.
                if (string.IsNullOrWhiteSpace(selection))
                {
                    return;
                }

                if (selection.Equals(BeaconRelationViewModel.AlertCancel))
                {
                    currentSelectedBeacon = null;
                }
                else if (selection.Equals(BeaconRelationViewModel.AlertOptionLinkWithPlace))
                {
                    // SelectionStarted must run before the helper opens its overlay, so that
                    // CreateRelation finds the beacon and the bars are disabled during the
                    // selection.
                    SelectionStarted(beacon);
                    relationHelper.HandlePlaceSelection(GridOverlayContainer);
                }
                else if (selection.Equals(BeaconRelationViewModel.AlertOptionLinkWithInspectionObject))
                {
                    SelectionStarted(beacon);
                    await relationHelper.HandleInspectionSelection(GridOverlayContainer);
                }
                else if (selection.Equals(BeaconRelationViewModel.AlertOptionDeleteLink))
                {
                    // Deletion uses the tapped beacon's id directly, not currentSelectedBeacon.
                    await HandleDelete(beacon.ObjectId);
                }

            }, _ =>
            {
                dialogIsAlreadyVisible = true;
            });
        }

        /// <summary>
        /// Sends Update with the selected beacon's id, the relation type and id, and false. A null
        /// response gives the unknown-error text and no retry button, and a failure adds "try
        /// again". When the alert callback reports pos true, the selection ends and the list
        /// reloads from the remote source; otherwise the call repeats itself with the same
        /// arguments. Type "Place" gives the place title, and any other type gives the inspection
        /// title.
        /// </summary>
        async Task CreateRelation(string type, string relationId)
        {
            SetLoadingView(true, 1);

            var response = await Manager.data.BeaconManager.Instance.Update(currentSelectedBeacon != null ? currentSelectedBeacon.ObjectId : string.Empty, type, relationId, false);
            SetLoadingView(false);

            var resultMsg = response != null ? response.Success ? BeaconRelationViewModel.AlertCreateSuccess : BeaconRelationViewModel.AlertCreateError + " " + response.Message : BeaconRelationViewModel.AlertUnknownError;
            var posBtn = response != null ? response.Success ? null : BeaconRelationViewModel.AlertOptionTryAgain : null;
            var title = type.Equals("Place") ? BeaconRelationViewModel.AlertOptionLinkWithPlace : BeaconRelationViewModel.AlertOptionLinkWithInspectionObject;

            DependencyService.Get<Core.IMessageHelper>().DisplayAlert(title, resultMsg, "Ok", posBtn, async (o, pos) =>
            {
                if (pos)
                {
                    SelectionFinished();
                    await InitRelationList(true);
                }
                else
                {
                    await CreateRelation(type, relationId);
                }

            }, false);
        }

        /// <summary>
        /// Follows the same alert and retry pattern as CreateRelation, but on pos it only reloads,
        /// because a delete never calls SelectionStarted.
        /// </summary>
        async Task HandleDelete(string beaconObjectId)
        {
            SetLoadingView(true, 2);

            var response = await Manager.data.BeaconManager.Instance.DeleteRelation(beaconObjectId);
            SetLoadingView(false);

            var resultMsg = response != null ? response.Success ? BeaconRelationViewModel.AlertDeleteSuccess : BeaconRelationViewModel.AlertDeleteError + " " + response.Message : BeaconRelationViewModel.AlertUnknownError;
            var posBtn = response != null ? response.Success ? null : BeaconRelationViewModel.AlertOptionTryAgain : null;

            DependencyService.Get<Core.IMessageHelper>().DisplayAlert(BeaconRelationViewModel.AlertOptionDeleteLink, resultMsg, "Ok", posBtn, async (o, pos) =>
            {
                if (pos)
                {
                    await InitRelationList(true);
                }
                else
                {
                    await HandleDelete(beaconObjectId);
                }

            }, false);
        }

        /// <summary>
        /// Disables the bottom bar and every toolbar item until SelectionFinished re-enables them.
        /// </summary>
        void SelectionStarted(Core.RBeacon beacon)
        {
            currentSelectedBeacon = beacon;
            BottomBar.IsEnabled = false;

            foreach (var item in ToolbarItems)
            {
                item.IsEnabled = false;
            }
        }

        void SelectionFinished()
        {
            currentSelectedBeacon = null;

            // Re-enabling is posted to the main thread, so the callback can be invoked from any
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                BottomBar.IsEnabled = true;

                foreach (var item in ToolbarItems)
                {
                    item.IsEnabled = true;
                }
            });
        }

        /// <summary>
        /// Wraps the callback-based alert in a task that completes when the alert is dismissed. The
        /// title is "Info" or the localized "Error".
        /// </summary>
        static Task DisplayMessage(string msg, bool info)
        {
            var tcs = new TaskCompletionSource<object>();
            var title = info ? "Info" : LocalizationPortableLib.Localize.GetString("Error");

            DependencyService.Get<Core.IMessageHelper>().DisplayAlert(title, msg, "Ok", null, p =>
            {
                tcs.SetResult(null);
            }, false);

            return tcs.Task;
        }

        void ShowFilterOptions()
        {
            // Read-only mode keeps IsBusy true, so the filter sheet never opens there.
            if (dialogIsAlreadyVisible || viewModel.IsBusy)
            {
                return;
            }

            // The cancel and reset options are passed separately from these four. A cancel result
            // matches no branch below and changes nothing.
            string[] buttons = {
                BeaconRelationViewModel.FilterOptionOnlyPlaces,
                BeaconRelationViewModel.FilterOptionOnlyInspection,
                BeaconRelationViewModel.FilterOptionOnlyLinked,
                BeaconRelationViewModel.FilterOptionOnlyNotLinked
                     };

            DependencyService.Get<Core.IMessageHelper>().DisplayActionSheet(BeaconRelationViewModel.FilterDialogTitle,
                BeaconRelationViewModel.AlertCancel,
                BeaconRelationViewModel.ResetFilter,
                buttons, selectedOption =>
            {
                dialogIsAlreadyVisible = false;

                if (string.IsNullOrWhiteSpace(selectedOption))
                {
                    return;
                }

                // Reselecting the active filter is ignored. Right after a load currentFilter is
                // empty, so reset is still applied then.
                if (currentFilter.Equals(selectedOption))
                {
                    return;
                }

                if (selectedOption.Equals(BeaconRelationViewModel.ResetFilter))
                {
                    // Restores the snapshot itself; later filters still build new lists from it
                    // with Where and ToList.
                    viewModel.BeaconRelationList = viewModel.SavedCompleteList;
                    currentFilter = BeaconRelationViewModel.ResetFilter;
                    ShowToolbarItemBadge(false);
                }
                else if (selectedOption.Equals(BeaconRelationViewModel.FilterOptionOnlyPlaces))
                {
                    // Keeps linked beacons whose RelationType is "Place"; the inspection filter
                    // below matches "Inventory" instead. For example, 3 linked places among 5
                    // beacons give a list of 3 and a ✓ badge.
                    viewModel.BeaconRelationList = viewModel.SavedCompleteList.Where(beacon => { return beacon.IsLinked && "Place".Equals(beacon.RelationType); })
                        .ToList();
                    currentFilter = BeaconRelationViewModel.FilterOptionOnlyPlaces;
                    ShowToolbarItemBadge();
                }
                else if (selectedOption.Equals(BeaconRelationViewModel.FilterOptionOnlyInspection))
                {
                    viewModel.BeaconRelationList = viewModel.SavedCompleteList.Where(beacon => { return beacon.IsLinked && "Inventory".Equals(beacon.RelationType); })
                        .ToList();
                    currentFilter = BeaconRelationViewModel.FilterOptionOnlyInspection;
                    ShowToolbarItemBadge();
                }
                else if (selectedOption.Equals(BeaconRelationViewModel.FilterOptionOnlyLinked))
                {
                    viewModel.BeaconRelationList = viewModel.SavedCompleteList.Where(beacon => { return beacon.IsLinked; })
                        .ToList();
                    currentFilter = BeaconRelationViewModel.FilterOptionOnlyLinked;
                    ShowToolbarItemBadge();
                }
                else if (selectedOption.Equals(BeaconRelationViewModel.FilterOptionOnlyNotLinked))
                {
                    viewModel.BeaconRelationList = viewModel.SavedCompleteList.Where(beacon => { return !beacon.IsLinked; })
                        .ToList();
                    currentFilter = BeaconRelationViewModel.FilterOptionOnlyNotLinked;
                    ShowToolbarItemBadge();
                }

            }, _ =>
            {
                dialogIsAlreadyVisible = true;
            });
        }

        /// <summary>
        /// Shows "✓" on the filter button when a filter is active and clears the badge text on
        /// reset, using red and white as the badge colours.
        /// </summary>
        void ShowToolbarItemBadge(bool show = true)
        {
            if (filterToolbarItem == null)
            {
                return;
            }

            var text = show ? "✓" : string.Empty;
            DependencyService.Get<Interfaces.IToolbarItemBadgeHelper>().SetBadgeText(this, filterToolbarItem, text, Color.Red, Color.White);
        }
    }
}
