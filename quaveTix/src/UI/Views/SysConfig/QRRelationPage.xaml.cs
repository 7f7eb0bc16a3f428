using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using LocalizationPortableLib;

using quaveTix.Core;
using quaveTix.Interfaces;

using Xamarin.Forms;

namespace quaveTix.UI.Views.SysConfig {
    /// <summary>
    /// This page allows the linking of QR codes with places or inspection objects.
    /// </summary>
    public partial class QRRelationPage : SEContentPage {
        /// <summary>
        /// Built with InitRelationList as its refresh callback, so pull-to-refresh runs the same
        /// load path as the page itself.
        /// </summary>
        private readonly ViewModel.Relations.QRRelationViewModel viewModel;
        private readonly Grid gridContainerLoadingView;
        private readonly CustomViews.InfoOverlayView infoOverlayView;
        private readonly RelationHelper relationHelper;
        private readonly ToolbarItem filterToolbarItem;
        private string currentFilter = string.Empty;
        /// <summary>
        /// Non-null only while a scan is in progress; OnAppearing completes it so the scan result
        /// is handled after the list has been reloaded.
        /// </summary>
        private TaskCompletionSource<bool> tcsOnAppearingAfterScan;
        /// <summary>
        /// Code that a pending place or inspection object link will be created for; cleared to an
        /// empty string when a selection ends or is cancelled.
        /// </summary>
        private string currentSelectedQRCodeId;
        /// <summary>
        /// Set when an action sheet appears and cleared in its callback, so taps and the filter
        /// button cannot open a second dialog on top of it.
        /// </summary>
        private bool dialogIsAlreadyVisible;

        /// <summary>
        /// Initializes the QRRelationPage.
        /// </summary>
        public QRRelationPage() : base(false, false) {
            InitializeComponent();

            // Filter ToolbarItem
            filterToolbarItem = new ToolbarItem {
                IconImageSource = (ImageSource)"ic_filter_list_white.png",
                Command = new Command(ShowFilterOptions)
            };
            ToolbarItems.Add(filterToolbarItem);

            // Starts input-transparent and is only inserted into GridRoot while loading, so it
            // blocks touches only while the overlay is shown.
            gridContainerLoadingView = new Grid { InputTransparent = true };
            // Spans two rows like GridOverlayContainer so the overlay covers the whole page.
            gridContainerLoadingView.SetValue(Grid.RowSpanProperty, 2);
            infoOverlayView = new CustomViews.InfoOverlayView {
                ViewModel = { InfoText = ViewModel.Relations.BaseRelationViewModel.StandardLoadingMsg }
            };

            viewModel = new ViewModel.Relations.QRRelationViewModel(InitRelationList);
            BindingContext = viewModel;
            Title = ViewModel.Relations.QRRelationViewModel.PageTitle;

            relationHelper = new RelationHelper {
                SelectionFinishedCallback = SelectionFinished,
                CreateRelationCallback = CreateRelation
            };

            // Placed after the view model and relation helper are created, because the scan
            // handler uses both.
            BottomBar.AddAsyncItem("glyphicons_259_qrcode", ScanClicked);
        }

        /// <summary>
        /// Triggered on appearing of the page. If data needs to be loaded it will be done here.
        /// </summary>
        protected override async void OnAppearing() {
            base.OnAppearing();

            // Runs on every appearance, including the return from the scanner page, so the list is
            // always reloaded from the server.
            await InitRelationList(true);
            // Releases a waiting ScanClicked. The field is null outside a scan, so an ordinary
            // appearance skips this.
            tcsOnAppearingAfterScan?.SetResult(true);
        }

        /// <summary>
        /// Triggered on disappearing of the page. Used to reset all attributes and caches.
        /// </summary>
        protected override void OnDisappearing() {
            base.OnDisappearing();

            // Clears the cache of the inspection object selection view each time the page is
            // hidden.
            CustomViews.InspectionObjectSelectionContentView.Cleanup();
        }

        /// <summary>
        /// Shows/Hides the loading view.
        /// </summary>
        /// <param name="show">True, if the loading view should become visible; otherwise, hides the loading view.</param>
        /// <param name="msg">An int that defines the message of the loading view.</param>
        private void SetLoadingView(bool show, int msg = 0) {
            // 1 selects the create message, 2 the delete message, and any other value the standard
            // loading message. The text is set before the show branch, so it is already in place
            // when the overlay becomes visible.
            switch (msg) {
                case 1:
                    infoOverlayView.ViewModel.InfoText = ViewModel.Relations.BaseRelationViewModel.CreateLoadingMsg;
                    break;
                case 2:
                    infoOverlayView.ViewModel.InfoText = ViewModel.Relations.BaseRelationViewModel.DeleteLoadingMsg;
                    break;
                default:
                    infoOverlayView.ViewModel.InfoText = ViewModel.Relations.BaseRelationViewModel.StandardLoadingMsg;
                    break;
            }

            if (show) {
                // IsBusy drives IsNotBusy, which hides the list while the overlay is shown.
                viewModel.IsBusy = true;
                gridContainerLoadingView.InputTransparent = false;
                // The grid is only added when it is not already shown, so overlapping loads share
                // one overlay.
                if (!GridRoot.Children.Contains(gridContainerLoadingView)) {
                    GridRoot.Children.Add(gridContainerLoadingView);
                    gridContainerLoadingView.Children.Add(infoOverlayView);
                }
            } else {
                viewModel.IsBusy = false;
                gridContainerLoadingView.InputTransparent = true;
                GridRoot.Children.Remove(gridContainerLoadingView);
                gridContainerLoadingView.Children.Remove(infoOverlayView);
            }
        }

        /// <summary>
        /// Trigger from clicking the scan button in the bottom bar.
        /// </summary>
        /// <returns></returns>
        private async Task ScanClicked() {
            // A scan can start before any list has loaded, and the lookup below must not run on a
            // null list.
            viewModel.SavedCompleteList ??= new List<RQRCode>();
            // Created before the scanner opens so that the OnAppearing fired when the scanner
            // closes can complete it.
            tcsOnAppearingAfterScan = new TaskCompletionSource<bool>();

            Manager.QRCodeScanResult scanResult = await Manager.QRCodeManager.ScanQrCode(Navigation);
            // A null result and a cancelled scan are handled alike: the selection is reset and
            // nothing is looked up.
            if (scanResult != null && !scanResult.WasCanceledByUser) {
                SetLoadingView(true);

                // Wait for on appearing to finish before further execution
                await tcsOnAppearingAfterScan.Task;

                // Handled scanned QR Code
                string scannedCode = scanResult.Result?.ToString() ?? string.Empty;
                // Only codes already in the loaded list can be linked; any other value, including
                // an empty result, shows the unknown-code error.
                RQRCode savedCode = viewModel.SavedCompleteList.FirstOrDefault(r => r.CodeId == scannedCode);
                if (savedCode != null) {
                    SetLoadingView(false);
                    HandleLinkingOptions(savedCode);
                } else {
                    SetLoadingView(false);
                    ShowErrorMsg(ViewModel.Relations.QRRelationViewModel.ErrorUnknownQRCodeScanned);
                }
            } else {
                // Reset selection if user canceled the scanning
                SelectionFinished();
            }

            // Reset so that later appearances do not try to complete a task that has already
            // finished.
            tcsOnAppearingAfterScan = null;
        }

        /// <summary>
        /// Initializes the relation list.
        /// </summary>
        /// <param name="loadRemote">True, will attempt to reload the relation list from the server. Otherwise, only the local list will be used.</param>
        private async Task InitRelationList(bool loadRemote) {
            SetLoadingView(true);

            // Show local entries first to avoid blank page on column loading error on very low performance devices
            if (!loadRemote) {
                // Local-only path, used by the view model callback, for example on
                // pull-to-refresh.
                viewModel.QRRelationsList = Manager.QRCodeManager.Instance.GetAllFromRealm().ToList();
            }

            // Try getting list from remote
            if (loadRemote || !viewModel.QRRelationsList.Any()) {
                Manager.Api.Response.SamResponse listResult = await Manager.QRCodeManager.Instance.LoadQrRelations(true);
                // On failure the list is cleared rather than left stale, and the method returns
                // before SavedCompleteList is updated, so filters still use the last good list.
                if (!listResult.Success) {
                    viewModel.QRRelationsList = new List<RQRCode>();
                    viewModel.IsRefreshing = false;
                    SetLoadingView(false);

                    await DisplayMessage(listResult.Message, false);
                    return;
                } else {
                    // The server response is stored locally, so the list is always read back from
                    // Realm.
                    viewModel.QRRelationsList = Manager.QRCodeManager.Instance.GetAllFromRealm().ToList();
                }
            }

            // Keeps an unfiltered copy that filters and scan lookups run against.
            viewModel.SavedCompleteList = viewModel.QRRelationsList ?? new List<RQRCode>();
            // A reload shows the full list, so the stored filter is cleared and picking the same
            // filter again applies it.
            currentFilter = string.Empty;

            SetLoadingView(false);
            viewModel.IsRefreshing = false;
        }

        /// <summary>
        /// Shows a pop-up dialog with the given message.
        /// </summary>
        /// <param name="msg">The message for the dialog.</param>
        /// <param name="info">True, if the message is just positive information; otherwise, the message indicates an error.</param>
        /// <returns>Task that is done when the alert message is dismissed.</returns>
        private static Task DisplayMessage(string msg, bool info) {
            TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
            string title = info ? "Info" : Localize.GetString("Error");

            // The alert works through a callback, so the task source turns its dismissal into
            // something the caller can await.
            DependencyService.Get<IMessageHelper>().DisplayAlert(title, msg, "Ok", null,
                onComplete: p => {
                    tcs.SetResult(null);
                });

            return tcs.Task;
        }

        /// <summary>
        /// Event for clicking/tapping a list entry.
        /// </summary>
        /// <param name="sender">The tapped element.</param>
        /// <param name="e">Arguments for the event.</param>
        private void Handle_ItemTapped(object sender, ItemTappedEventArgs e) {
            if (!(e.Item is RQRCode rQRCode)) {
                return;
            }

            HandleLinkingOptions(rQRCode);
        }

        /// <summary>
        /// Shows dialog with options what to do for a not linked or linked code.
        /// </summary>
        /// <param name="code">The code that should be checked for.</param>
        private void HandleLinkingOptions(RQRCode code) {
            // Ignores taps while another action sheet is open.
            if (dialogIsAlreadyVisible) {
                return;
            }

            string title = code.IsLinked
                ? code.RelationObjectTitleChecked + "\n" + ViewModel.Relations.BaseRelationViewModel.AlertTitleEditLink
                : ViewModel.Relations.BaseRelationViewModel.AlertTitleNewLink;

            string[] options = {
                ViewModel.Relations.BaseRelationViewModel.AlertOptionLinkWithPlace,
                ViewModel.Relations.BaseRelationViewModel.AlertOptionLinkWithInspectionObject,
            };

            // The delete option is offered only for linked codes; passing null leaves it out.
            DependencyService.Get<IMessageHelper>().DisplayActionSheet(title, ViewModel.Relations.BaseRelationViewModel.AlertCancel, code.IsLinked ? ViewModel.Relations.BaseRelationViewModel.AlertOptionDeleteLink : null, options,
                selectionCallback: async selection => {
                    dialogIsAlreadyVisible = false;
                    // An empty selection, such as a dismissal without a choice, does nothing.
                    if (string.IsNullOrWhiteSpace(selection)) {
                        return;
                    }

                    if (selection.Equals(ViewModel.Relations.BaseRelationViewModel.AlertCancel)) {
                        currentSelectedQRCodeId = string.Empty;

                    } else if (selection.Equals(ViewModel.Relations.BaseRelationViewModel.AlertOptionLinkWithPlace)) {
                        // Stores the code and disables the bars before the helper opens its
                        // picker. The helper later calls CreateRelation or SelectionFinished.
                        SelectionStarted(code.CodeId);
                        relationHelper.HandlePlaceSelection(GridOverlayContainer);

                    } else if (selection.Equals(ViewModel.Relations.BaseRelationViewModel.AlertOptionLinkWithInspectionObject)) {
                        SelectionStarted(code.CodeId);
                        await relationHelper.HandleInspectionSelection(GridOverlayContainer);

                    } else if (selection.Equals(ViewModel.Relations.BaseRelationViewModel.AlertOptionDeleteLink)) {
                        await HandleDelete(code.CodeId);
                    }
                },
                onAppearing: dialog => {
                    dialogIsAlreadyVisible = true;
                });
        }

        /// <summary>
        /// Delete the links of a QR Code.
        /// </summary>
        /// <param name="codeId">Id of the code whose link should be deleted.</param>
        /// <returns>Task that represents the API call.</returns>
        private async Task HandleDelete(string codeId) {
            // 2 selects the delete loading message.
            SetLoadingView(true, 2);
            Manager.Api.Response.SamResponse deleteResult = await Manager.QRCodeManager.Instance.DeleteQRRelation(codeId);
            SetLoadingView(false);

            string alertMsg = deleteResult == null ? ViewModel.Relations.BaseRelationViewModel.AlertUnknownError
                : deleteResult.Success ? ViewModel.Relations.BaseRelationViewModel.AlertDeleteSuccess
                : ViewModel.Relations.BaseRelationViewModel.AlertDeleteError + " " + deleteResult.Message;

            // Try again is offered only for a failed response; a null response gets only the Ok
            // button.
            string option = deleteResult == null || deleteResult.Success ? null : ViewModel.Relations.BaseRelationViewModel.AlertOptionTryAgain;

            DependencyService.Get<IMessageHelper>().DisplayAlert(ViewModel.Relations.BaseRelationViewModel.AlertOptionDeleteLink, alertMsg, "Ok", option,
                onComplete: async (o, pos) => {
                    // Ok reloads the list. Try again repeats the delete with the same id, as often
                    // as the user chooses.
                    if (pos) {
                        await InitRelationList(true);
                    } else {
                        await HandleDelete(codeId);
                    }
                });
        }

        /// <summary>
        /// <para>Creates a link between a qr code and place or inspection object.</para>
        /// <para>Which type of object is linked is defined by the first parameter.</para>
        /// </summary>
        /// <param name="type"><para>Defines the type of relation created.</para>
        /// <para><c>Place</c> defines a link between a qr code and a place.</para>
        /// <para><c>Inventory</c> defines a link between a qr code and an inspection object.</para>
        /// </param>
        /// <param name="relationId">Guid of the object that is to be linked to the qr code.</param>
        /// <returns>Task that represents the API call for creating a link.</returns>
        private async Task CreateRelation(string type, string relationId) {
            SetLoadingView(true, 1);
            // Uses the code stored by SelectionStarted. Because SelectionFinished is only called
            // on Ok, a retry still has the same code.
            Manager.Api.Response.SamResponse createResult = await Manager.QRCodeManager.Instance.CreateQRRelation(type, relationId, currentSelectedQRCodeId);
            SetLoadingView(false);

            string alertMsg = createResult == null ? ViewModel.Relations.BaseRelationViewModel.AlertUnknownError
                : createResult.Success ? ViewModel.Relations.BaseRelationViewModel.AlertCreateSuccess
                : ViewModel.Relations.BaseRelationViewModel.AlertCreateError + " " + createResult.Message;

            string option = createResult == null || createResult.Success ? null : ViewModel.Relations.BaseRelationViewModel.AlertOptionTryAgain;

            // Any type other than exactly "Place" is titled as an inspection object link.
            string title = type.Equals("Place") ? ViewModel.Relations.BaseRelationViewModel.AlertOptionLinkWithPlace
                : ViewModel.Relations.BaseRelationViewModel.AlertOptionLinkWithInspectionObject;

            DependencyService.Get<IMessageHelper>().DisplayAlert(title, alertMsg, "Ok", option,
                onComplete: async (o, pos) => {
                    if (pos) {
                        // Ok ends the selection mode before reloading; Try again keeps it and
                        // calls this method again.
                        SelectionFinished();
                        await InitRelationList(true);
                    } else {
                        await CreateRelation(type, relationId);
                    }
                });
        }

        /// <summary>
        /// Indicates that the selection action was started and therefore disables parts of the UI.
        /// </summary>
        /// <param name="codeId">Id of the code that is selected for the next action.</param>
        private void SelectionStarted(string codeId) {
            currentSelectedQRCodeId = codeId;
            BottomBar.IsEnabled = false;
            foreach (ToolbarItem toolbarItem in ToolbarItems) {
                toolbarItem.IsEnabled = false;
            }
        }

        /// <summary>
        /// Indicates that the selection is finished and reenables the UI.
        /// </summary>
        private void SelectionFinished() {
            // Runs on the main thread because it can be called from scan and helper callbacks. The
            // id below is cleared at once, not in the queued action.
            Device.BeginInvokeOnMainThread(() => {
                BottomBar.IsEnabled = true;
                foreach (ToolbarItem toolbarItem in ToolbarItems) {
                    toolbarItem.IsEnabled = true;
                }
            });

            currentSelectedQRCodeId = string.Empty;
        }

        /// <summary>
        /// Shows the error message with the given text.
        /// </summary>
        /// <param name="errorMsg">The error message that should be displayed.</param>
        private static void ShowErrorMsg(string errorMsg) {
            DependencyService.Get<IMessageHelper>()
                .DisplayAlert(Localize.GetString("Error"), errorMsg, "Ok");
        }

        /// <summary>
        /// Shows a action sheet with options for display filters.
        /// </summary>
        private void ShowFilterOptions() {
            if (dialogIsAlreadyVisible) {
                return;
            }

            string[] filters ={
                ViewModel.Relations.BaseRelationViewModel.FilterOptionOnlyPlaces,
                ViewModel.Relations.BaseRelationViewModel.FilterOptionOnlyInspection,
                ViewModel.Relations.BaseRelationViewModel.FilterOptionOnlyLinked,
                ViewModel.Relations.BaseRelationViewModel.FilterOptionOnlyNotLinked,
            };

            DependencyService.Get<IMessageHelper>().DisplayActionSheet(ViewModel.Relations.BaseRelationViewModel.FilterDialogTitle, ViewModel.Relations.BaseRelationViewModel.AlertCancel, ViewModel.Relations.BaseRelationViewModel.ResetFilter, filters,
                selectionCallback: selectedOption => {
                    dialogIsAlreadyVisible = false;
                    // Picking the filter that is already active does nothing. Cancel is not
                    // matched by any branch below and leaves the list unchanged.
                    if (currentFilter.Equals(selectedOption)) {
                        return;
                    }

                    if (selectedOption.Equals(ViewModel.Relations.BaseRelationViewModel.ResetFilter)) {
                        // Reset shows the saved full list again and stores ResetFilter, so
                        // choosing reset twice does nothing the second time.
                        viewModel.QRRelationsList = viewModel.SavedCompleteList;
                        currentFilter = ViewModel.Relations.BaseRelationViewModel.ResetFilter;
                        ShowToolbarItemBadge(false);
                    } else if (selectedOption.Equals(ViewModel.Relations.BaseRelationViewModel.FilterOptionOnlyPlaces)) {
                        // The place and inspection filters also require IsLinked, so unlinked
                        // codes that still carry a type are left out. Every filter runs on
                        // SavedCompleteList, so filters replace each other instead of stacking.
                        viewModel.QRRelationsList = viewModel.SavedCompleteList.Where(qr => qr.IsLinked && "Place".Equals(qr.RelationType)).ToList();
                        currentFilter = ViewModel.Relations.BaseRelationViewModel.FilterOptionOnlyPlaces;
                        ShowToolbarItemBadge();
                    } else if (selectedOption.Equals(ViewModel.Relations.BaseRelationViewModel.FilterOptionOnlyInspection)) {
                        viewModel.QRRelationsList = viewModel.SavedCompleteList.Where(qr => qr.IsLinked && "Inventory".Equals(qr.RelationType)).ToList();
                        currentFilter = ViewModel.Relations.BaseRelationViewModel.FilterOptionOnlyInspection;
                        ShowToolbarItemBadge();
                    } else if (selectedOption.Equals(ViewModel.Relations.BaseRelationViewModel.FilterOptionOnlyLinked)) {
                        viewModel.QRRelationsList = viewModel.SavedCompleteList.Where(qr => qr.IsLinked).ToList();
                        currentFilter = ViewModel.Relations.BaseRelationViewModel.FilterOptionOnlyLinked;
                        ShowToolbarItemBadge();
                    } else if (selectedOption.Equals(ViewModel.Relations.BaseRelationViewModel.FilterOptionOnlyNotLinked)) {
                        viewModel.QRRelationsList = viewModel.SavedCompleteList.Where(qr => !qr.IsLinked).ToList();
                        currentFilter = ViewModel.Relations.BaseRelationViewModel.FilterOptionOnlyNotLinked;
                        ShowToolbarItemBadge();
                    }
                },
                onAppearing: dialog => {
                    dialogIsAlreadyVisible = true;
                });
        }

        /// <summary>
        /// Determines if the filter indicator should be shown.
        /// </summary>
        /// <param name="show">True, indicator will be visible; otherwise, the indicator is hidden.</param>
        private void ShowToolbarItemBadge(bool show = true) {
            // The badge is drawn on this toolbar item, so without it there is nothing to mark.
            if (filterToolbarItem == null) {
                return;
            }

            // An empty text removes the badge.
            string indicator = show ? "✓" : string.Empty;
            DependencyService.Get<IToolbarItemBadgeHelper>().SetBadgeText(this, filterToolbarItem, indicator, Color.Red,
                Color.White);
        }
    }
}
