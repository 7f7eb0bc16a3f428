/*
 * Shows one inspection object and keeps a bottom bar with badge counts for attachments,
 * inspections and maintenance log entries, plus an upload action. The constructor builds the view
 * model with RefreshPage as its callback and sets IsBusy, which is cleared at the end of
 * OnAppearing. OnAppearing loads the object once, guarded by isPageInitialized, and pops the page
 * if loading fails; it refreshes the three badges on every appearance. Tapping the photo opens an
 * action sheet, and the label of the chosen option decides whether to change, download or open the
 * image. Longer operations are wrapped in AddLoadingView and RemoveLoadingView, which add and
 * remove one shared overlay in gridOverlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Manager.Api.Response;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.Attachments.AttachmentsOverviewList;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.Inspection;
using quaveTix.UI.Views.Inspection.Objects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionObjectDetailsPage : SEContentPage
    {
        /// <summary>
        /// Binding context of the page and binding source for the bottom bar's IsEnabled.
        /// </summary>
        private InspectionObjectDetailsViewModel viewModel;
        /// <summary>
        /// Created once and reused by every loading call; AddLoadingView and RemoveLoadingView
        /// check whether gridOverlay already contains it.
        /// </summary>
        private InfoOverlayView infoOverlayView;
        /// <summary>
        /// Set only after LoadObject succeeds, so later appearances skip loading but still refresh
        /// the badges.
        /// </summary>
        private bool isPageInitialized;

        /// <summary>
        /// Indexes returned by BottomBar.AddItem, later passed to SetBadge to update each item's
        /// badge.
        /// </summary>
        private int attachmentMenuItemIndex;
        private int inspectionMenuItemIndex;
        private int maintenanceLogMenuItemIndex;

        public InspectionObjectDetailsPage(string objectId, bool forceDownload = false) : base(true, true)
        {
            InitializeComponent();
            EnableQueueMessage(false);
            HideConnectivityStatusToolbarItem();
            viewModel =
                new InspectionObjectDetailsViewModel(objectId, forceDownload, RefreshPage);
            BindingContext = viewModel;
            infoOverlayView = new InfoOverlayView();
            infoOverlayView.SetRowSpan(2);
            SetupBottomBar();
            // Remains true until OnAppearing has loaded the object and filled in the badges.
            viewModel.IsBusy = true;
        }

        private void SetupBottomBar()
        {
            attachmentMenuItemIndex = BottomBar.AddItem("ic_attach_file_white", PushAttachmentPage);
            // The attachment badge starts at "0", the other two start empty, until the update
            // methods set real counts.
            BottomBar.AddBadge(attachmentMenuItemIndex, "0");
            inspectionMenuItemIndex = BottomBar.AddItem("ic_pruefergebnis_grau", PushInspectionOverviewPage);
            BottomBar.AddBadge(inspectionMenuItemIndex, "");
            maintenanceLogMenuItemIndex = BottomBar.AddItem("ic_access_time_black_24dp", PushMaintenanceLogOverviewPage);
            BottomBar.AddBadge(maintenanceLogMenuItemIndex, "");
            BottomBar.AddAsyncItem("ic_check_white_24dp", OnUpload);
            // Enables the bottom bar from the view model's IsNotBusy property.
            Binding binding = new Binding {Source = viewModel, Path = "IsNotBusy"};
            BottomBar.SetBinding(BottomBarContentView.IsEnabledProperty, binding);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (!isPageInitialized)
                {
                    // If loading fails, the page is popped and nothing below runs, so IsBusy stays
                    // true.
                    var success = await viewModel.LoadObject();
                    if (!success)
                    {
                        await Navigation.PopAsync();
                        return;
                    }

                    Title = viewModel.Description;
                    isPageInitialized = true;
                }

                // Runs on every appearance, so counts changed in pushed pages show up after
                // returning; resetting IsBusy afterwards also undoes the IsBusy set by the
                // navigation handlers before pushing.
                await UpdateInspectionCount();
                await UpdateMaintenanceLogCount();
                UpdateAttachmentCount();
                viewModel.IsBusy = false;
                await viewModel.CheckForPhoto();
            });
        }

        private async Task UpdateInspectionCount()
        {
            var inspectionCount = await viewModel.GetInspectionCount();
            BottomBar.SetBadge(inspectionMenuItemIndex, inspectionCount.ToString());
        }
        
        private async Task UpdateMaintenanceLogCount()
        {
            var maintenanceLogCount = await viewModel.GetMaintenanceLogCount();
            BottomBar.SetBadge(maintenanceLogMenuItemIndex, maintenanceLogCount.ToString());
        }

        private void UpdateAttachmentCount()
        {
            // Counted from AttachmentManager synchronously, unlike the other two counts, which
            // come from the view model.
            int count = AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(viewModel.ObjectObjectId).Count();
            BottomBar.SetBadge(attachmentMenuItemIndex, count.ToString());
        }
        
        private void OnPhotoTapped(object sender, EventArgs eventArgs)
        {
            // Taps are ignored while a photo operation is in progress.
            if (viewModel.IsPhotoBusy)
            {
                return;
            }

            // Changing the image is always offered; downloading is offered when a new photo exists
            // and forced offline mode is off; otherwise opening is offered if the photo was
            // downloaded. Download and open never appear together.
            List<string> options = new List<string> {viewModel.LabelChangeImage};
            if (viewModel.IsNewPhotoAvailable && !QueueManager.IsForcedOfflineModeOn())
            {
                options.Add(viewModel.LabelDownloadImage);
            } else if (viewModel.WasPhotoDownloaded)
            {
                options.Add(viewModel.LabelOpenImage);
            }

            IMessageHelper helper = DependencyService.Get<IMessageHelper>();
            helper.DisplayActionSheet(viewModel.LabelSelect, viewModel.LabelCancel, null,
                options.ToArray(), OnImageOptionSelected);
        }

        private void OnImageOptionSelected(string option)
        {
            // The option is matched by its display text, so the three labels must be different.
            if (option == viewModel.LabelChangeImage)
            {
                PushPhotoAttachmentPage();
            } else if (option == viewModel.LabelDownloadImage)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await ShowDownloadPhotoPrompt();
                });
            } else if (option == viewModel.LabelOpenImage)
            {
                // On iOS the image opens in an in-app AttachmentDisplayPage; other platforms pass
                // the file to an external app by the "*.jpg" mime type.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        viewModel.IsBusy = true;
                        await Task.Delay(100);
                        await Navigation.PushAsync(new AttachmentDisplayPage(viewModel.ImagePath, false));
                    });
                } 
                else
                {
                    DependencyService.Get<IHandleFileIntent>().OpenExternalAppByMimeType("*.jpg", viewModel.ImagePath);
                }
            }
        }

        public async Task ShowDownloadPhotoPrompt()
        {
            // Completed in both branches, so callers resume once the dialog is answered and, if
            // confirmed, only after the download has finished.
            var tcs = new TaskCompletionSource<bool>();

            // Example: ImageSize 2621440 bytes divided by 1048576 gives 2.5, formatted as "2.50",
            // so the message reads "<size label> 2.50 MB. <question label>".
            string confirmMessage = string.Format("{0} {1} MB. {2}", viewModel.LabelTotalFileSize,
                (viewModel.ImageSize / 1048576d).ToString("0.00"),
                viewModel.LabelAskForDownload);
            IMessageHelper helper = DependencyService.Get<IMessageHelper>();
            helper.DisplayAlert(viewModel.LabelWarning, confirmMessage,
                viewModel.LabelYes, viewModel.LabelNo,
                async confirmed =>
                {
                    if (confirmed)
                    {
                        await DownloadImage();
                        tcs.SetResult(true);
                    }
                    else
                    {
                        tcs.SetResult(true);
                    }
                });
            await tcs.Task;
        }

        private async Task DownloadImage()
        {
            await AddLoadingView(viewModel.LabelDownloadingPhoto);
            await viewModel.DownloadImage();
            await RemoveLoadingView();
        }

        private void PushAttachmentPage()
        {
            // Prevents a second push while a previous navigation is still marked busy.
            if (viewModel.IsBusy)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                viewModel.IsBusy = true;
                await Task.Delay(100);
                // If ObjectId is not numeric, TryParse leaves currentObjectId at 0 and that value
                // is passed on.
                int.TryParse(viewModel.ObjectId, out var currentObjectId);
                AttachmentOverviewListPage overviewPage = new AttachmentOverviewListPage
                    (AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(viewModel.ObjectObjectId).ToList(),
                        typeof(RAttachment), currentObjectId, AttachmentManager.InspectionObjectRelationType,
                        typeof(RInspectionObject), viewModel.ObjectObjectId, false, false);
                await Navigation.PushAsync(overviewPage);
            });
        }

        private void PushPhotoAttachmentPage()
        {
            // Checks IsBusy but does not set it, unlike PushAttachmentPage.
            if (viewModel.IsBusy)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                AttachmentOverviewListPage overviewPage =
                    new AttachmentOverviewListPage(viewModel.ObjectObjectId, OnPhotoAccepted, false);
                await Navigation.PushAsync(overviewPage);
            });
        }

        private void OnPhotoAccepted(string filePath)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await AddLoadingView(viewModel.LabelPleaseWait);
                string result = await viewModel.UploadImage(filePath);
                // Interprets the returned string: a result equal to the added-to-queue label
                // counts as a queued success, null or whitespace as a direct success, and any
                // other text as an error message shown to the user.
                var isAddedToQueue = result == viewModel.LabelAddedToQueue;
                var isSuccess = isAddedToQueue || string.IsNullOrWhiteSpace(result);
                DependencyService.Get<IMessageHelper>().DisplayAlert(isSuccess ? viewModel.LabelInfo : viewModel.LabelError,
                    isSuccess ? (isAddedToQueue ? viewModel.LabelAddedToQueue : viewModel.LabelUploadSuccess) : result, viewModel.LabelOk,
                    string.Empty);
                await RemoveLoadingView();
            });
        }

        private async Task AddLoadingView(string infoText)
        {
            // Adds the overlay only if it is absent, so nested calls do not add it twice; in that
            // case the text of the first call is kept.
            if (!gridOverlay.Children.Contains(infoOverlayView))
            {
                infoOverlayView.ViewModel.InfoText = infoText;
                gridOverlay.Children.Add(infoOverlayView);
                await Task.Delay(100);
            }
        }

        private async Task RemoveLoadingView()
        {
            if (gridOverlay.Children.Contains(infoOverlayView))
            {
                gridOverlay.Children.Remove(infoOverlayView);
                await Task.Delay(100);
            }
        }

        private void PushInspectionOverviewPage()
        {
            // There is no IsBusy guard here, unlike the attachment navigation, so repeated taps
            // can push more than once.
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                viewModel.IsBusy = true;
                await Task.Delay(100);
                await Navigation.PushAsync(new InspectionOverviewPage(viewModel.ObjectId, null));
            });
        }

        private void PushMaintenanceLogOverviewPage()
        {
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                viewModel.IsBusy = true;
                await Task.Delay(100);
                // objectId becomes 0 when ObjectId cannot be parsed.
                int.TryParse(viewModel.ObjectId, out var objectId);
                await Navigation.PushAsync(new InspectionMaintenanceLogOverviewPage(objectId));
            });
        }

        private async Task OnUpload()
        {
            await AddLoadingView(viewModel.LabelPleaseWait);
            SamResponse response = await viewModel.Upload();
            if (response.Success)
            {
                // Attachments that have not been uploaded are sent after the object itself; the
                // overlay is removed first because UploadAttachments receives gridOverlay.
                if (AttachmentManager.Instance.AreNotUploadedAttachmentsExistent(viewModel.ObjectObjectId))
                {
                    await RemoveLoadingView();
                    await AttachmentManager.Instance.UploadAttachments(viewModel.ObjectObjectId, gridOverlay);
                }

                // A success alert shows the queue message if the response message equals that
                // label, otherwise the upload-success label; confirming the alert pops the page.
                DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelInfo, response.Message == viewModel.LabelAddedToQueue ? viewModel.LabelAddedToQueue : viewModel.LabelUploadSuccess,
                    viewModel.LabelOk, string.Empty, posAction =>
                {
                    Device.BeginInvokeOnMainThread(async () => { await Navigation.PopAsync(); });
                });
            }
            else
            {
                // The view model's error text and the response message are joined by a newline.
                DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError,
                    viewModel.LabelUploadError + "\n" + response.Message, viewModel.LabelOk, String.Empty);
            }

            // Does nothing if the overlay was already removed in the attachment branch.
            await RemoveLoadingView();
        }

        private void RefreshPage()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var objectId = viewModel.ObjectId;
                // Pushes a new instance with forceDownload set to true, then removes this page
                // from the stack so going back does not return to the old instance.
                InspectionObjectDetailsPage page = new InspectionObjectDetailsPage(objectId, true);
                await Navigation.PushAsync(page);
                page.Navigation.RemovePage(this);
            });
        }
    }
}
