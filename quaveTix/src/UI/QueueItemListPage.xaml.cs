/*
 * Shows the queue items that have not been uploaded yet and lets the user upload or discard them,
 * showing each item's upload state as it goes. The constructor wires the page to QueueManager: two
 * single-slot delegates report per-item progress and results, and the OnError event raises a
 * retry-or-delete dialog. OnAppearing loads the pending items and asks the user what to do, and
 * OnDisappearing deletes items and detaches the error handler. When a finished callback is given,
 * the page gets a cancel button, and leaving it pops the modal stack before that callback runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using Realms;
using quaveTix.Core;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.CustomViews.CollectionViews;
using quaveTix.UI.Views.Menu;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QueueItemListPage : SEContentPage
    {
        /// <summary>
        /// Null when the parameterless constructor is used; otherwise invoked by
        /// HandleAuthPageFinish after the modal page has been popped.
        /// </summary>
        readonly Func<Task>? queueHandleFinished;
        readonly QueueItemListViewModel viewModel;
        readonly bool addCancelButton;

        bool allSucceeded = true;
        /// <summary>
        /// Set only when the user picks the delete option in either dialog; OnDisappearing passes
        /// its negation to QueueManager.DeleteItems.
        /// </summary>
        bool deleteAllOnDisappear;

        public QueueItemListPage() : this(null)
        {
        }

        public QueueItemListPage(Func<Task>? finishedCallback) : base(false, false)
        {
            InitializeComponent();
            Title = "Queue";
            viewModel = new QueueItemListViewModel();
            BindingContext = viewModel;

            if (finishedCallback != null)
            {
                queueHandleFinished = finishedCallback;
                // The cancel button exists only when there is a callback to report completion to.
                addCancelButton = true;
            }

            DefaultCollectionViewContainer.SetDataTemplate(new QueueItemCellTemplate());

            if (addCancelButton) BottomBar.AddAsyncItem("ic_clear", async () => await HandleAuthPageFinish());

            // The check button starts the upload directly through QueueManager.HandleQueue.
            BottomBar.AddAsyncItem("ic_check_white_24dp", QueueManager.HandleQueue);
            // These are plain assignments, not event subscriptions, so the most recently
            // constructed page replaces any earlier page's handlers.
            QueueManager.LoadingIndicator = HandleLoadingIndicator;
            QueueManager.UploadSucceeded = HandleUploadResultIndicator;
            QueueManager.OnError += HandleError;
        }

        /// <summary>
        /// The dialog cannot be dismissed, so the user must either retry the whole queue or mark
        /// everything for deletion and leave the page, by the modal path or by a normal pop.
        /// </summary>
        private void HandleError(string errorMsg)
        {
            allSucceeded = false;

            DependencyService.Get<IMessageHelper>().DisplayAlert(
                Localize.GetString("Error"),
                errorMsg,
                Localize.GetString("queue_user_decision_dialog_option_try_to_upload_again"),
                Localize.GetString("queue_user_decision_dialog_option_delete"),
                async (x, retry) =>
                {
                    if (retry)
                    {
                        allSucceeded = true;
                        await QueueManager.HandleQueue();
                    }
                    else
                    {
                        deleteAllOnDisappear = true;
                        if (IsModalPage()) await HandleAuthPageFinish();
                        else await Navigation.PopAsync();
                    }
                }, dismissable: false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            CheckModalPagePadding();
            // Removed first so the handler from the constructor is not added twice.
            QueueManager.OnError -= HandleError;
            QueueManager.OnError += HandleError;

            // The same list feeds both the collection view and the decision below, so the prompt
            // appears only when at least one item is pending.
            var unuploadedItems = QueueManager.GetNotUploadedQueueItems();
            DefaultCollectionViewContainer.SetItemSource(
                new System.Collections.ObjectModel.ObservableCollection<RealmObject>(unuploadedItems));
            if (unuploadedItems.Any())
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(
                    "Info",
                    Localize.GetString("queue_user_decision_dialog"),
                    Localize.GetString("queue_user_decision_dialog_option_upload"),
                    Localize.GetString("queue_user_decision_dialog_option_delete"),
                    async (s, pos) =>
                    {
                        if (pos)
                        {
                            await QueueManager.HandleQueue();
                        }
                        else
                        {
                            deleteAllOnDisappear = true;
                            if (IsModalPage()) await HandleAuthPageFinish();
                            else await Navigation.PopAsync();
                        }
                    }, dismissable: !IsModalPage());
            }
        }

        async Task HandleAuthPageFinish(bool exitWithDelay = false)
        {
            // Optional pause of 2000 ms before leaving.
            if (exitWithDelay) await Task.Delay(2000);

            // Order matters: forced offline mode is cleared and the modal is popped before the
            // caller's callback runs.
            QueueManager.SetForcedOfflineMode(false);

            await Navigation.PopModalAsync();
            queueHandleFinished?.Invoke();
        }

        protected override void OnDisappearing()
        {
            // Passes true unless the user chose delete, so the argument is false only after that
            // choice.
            QueueManager.DeleteItems(!deleteAllOnDisappear);
            MainMenu.UpdateQueueItemCount();
            // Unsubscribes the handler added in the constructor and in OnAppearing. A page reached through the public
            // constructor would otherwise stay referenced by QueueManager and show error dialogs
            // after it is gone.
            QueueManager.OnError -= HandleError;
            // Resets QueueManager's counter each time the page is left.
            QueueManager.testErrorCounter = 0;
        }

        private void CheckModalPagePadding()
        {
            // Adds 50 units of top padding only when the page is shown modally.
            if (IsModalPage()) viewModel.PaddingRoot = new Thickness(0, 50, 0, 0);
        }

        /// <summary>
        /// True only when the topmost modal page is a QueueItemListPage; a null modal stack gives
        /// null, which fails the type test and yields false.
        /// </summary>
        private bool IsModalPage() => Navigation.ModalStack?.LastOrDefault() is QueueItemListPage;

        private void HandleLoadingIndicator(RealmObject queueItem)
        {
            // Items are matched with Equals against each RQueueItem in the current source; the
            // property changes are posted to the main thread.
            foreach (var element in DefaultCollectionViewContainer.GetItemSource())
            {
                if (element is RQueueItem listItem && queueItem.Equals(listItem))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        listItem.IsUploadInProgress = true;
                        listItem.SuccessImageIsTransparent = true;
                    });
                }
            }
        }

        private void HandleUploadResultIndicator(RealmObject queueItem, bool uploadSuccess)
        {
            // Casts without a type check, so a non-RQueueItem argument throws here.
            Logger.WriteLine($"FailedAttachments.Count {((RQueueItem)queueItem).FailedAttachments.Count}");
            if (!uploadSuccess)
            {
                allSucceeded = false;
            }

            foreach (var element in DefaultCollectionViewContainer.GetItemSource())
            {
                if (element is RQueueItem listItem && queueItem.Equals(listItem))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        listItem.IsUploadInProgress = false;
                        // On success the image is opaque and IsUploadSuccess is true; on failure
                        // the image stays transparent and IsUploadSuccess is false.
                        listItem.SuccessImageIsTransparent = !uploadSuccess;
                        listItem.IsUploadSuccess = uploadSuccess;
                    });
                }
            }
        }

        private void HandleAttachmentFailed(RealmObject queueItemWithFailedAttachments)
        {
        }
    }
}
