/*
 * Backs a queue item cell template with two tap handlers that let the user retry or delete an
 * item's failed attachment uploads. Each handler acts only when the sender is a ButtonContentView
 * bound to an RQueueItem, otherwise returns silently, then hands the item's FailedAttachments and
 * ObjectId to QueueManager.
 */
using quaveTix.Core;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QueueItemCellTemplate : DataTemplate
	{
		public QueueItemCellTemplate()
		{
			InitializeComponent();
		}

        /// <summary>
        /// The handler is async void so it fits the event signature while awaiting the retry.
        /// </summary>
        private async void OnRetryAttachmentUploadTapped(object sender, EventArgs e) {
            if (!(sender is UI.Views.CustomViews.ButtonContentView buttonContentView)) {
                return;
            }

            // The tapped button's binding context identifies which queue item to act on.
            var queueItem = (buttonContentView.BindingContext as RQueueItem);
            if (queueItem == null) {
                return;
            }

            await QueueManager.RetryAttachmentUpload(queueItem.FailedAttachments, queueItem.ObjectId);
        }

        private void OnDeleteAttachmentsTapped(object sender, EventArgs e) {
            if (!(sender is UI.Views.CustomViews.ButtonContentView buttonContentView))
            {
                return;
            }

            var queueItem = (buttonContentView.BindingContext as RQueueItem);
            if (queueItem == null) {
                return;
            }

            QueueManager.DeleteRelatedAttachments(queueItem.FailedAttachments, queueItem.ObjectId);
        }
    }
}
