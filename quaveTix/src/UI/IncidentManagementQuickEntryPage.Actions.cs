/*
 * Handles the quick entry page's actions: submitting an incident quick entry with its attachments,
 * opening the attachment list, setting a place, and choosing or adding body parts. OnSubmit saves
 * the entry locally, uploads it through the incident manager, uploads pending attachments, and
 * deletes the local objects only after a real upload. Standard and other body parts share one list
 * selection overlay, and the view model's AreOtherBodyPartsVisible flag records which list is
 * showing. A newly typed other body part is written to the database and then sent through the
 * overlay's selection event as if it had been picked.
 */
using System;
using quaveTix.UI.ViewModel;
using quaveTix.UI.Views.CustomViews;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using quaveTix.Core;
using quaveTix.Models.IncidentManagement;
using quaveTix.Manager;
using quaveTix.Manager.Api.Response;
using quaveTix.UI.Views.Attachments.AttachmentsOverviewList;

namespace quaveTix.UI
{
    public partial class IncidentManagementQuickEntryPage : SEContentPage
    {
        #region Add Quick Entry
        public async Task OnSubmit()
        {
            // Validation runs before any state changes, so a failed check leaves the bar enabled
            // and stores nothing.
            if (!AreMandatoryFieldsValid()) return;

            // The bar stays disabled until the end, so a second tap cannot start a duplicate save
            // and upload.
            BottomBar.Enable(false);

            // The entry is stored before the upload, so it still exists if the upload fails or is
            // only queued.
            viewModel.NewStoreQuickEntryToDatabase();

            // Display Upload Results Overlay
            if (!gridOverlay.Children.Contains(infoOverlayView))
            {
                infoOverlayView.ViewModel.InfoText = viewModel.BusyMessage;
                gridOverlay.Children.Add(infoOverlayView);
                // The short delay lets the overlay render before the upload is awaited.
                await Task.Delay(100);
            }

            // Upload Quick Entry
            var response = await IncidentManagementManager.Instance.UploadQuickEntry(viewModel.QuickEntry);

            // Upload Attachments
            if (response.Success && AttachmentManager.Instance.AreNotUploadedAttachmentsExistent(viewModel.QuickEntry.ObjectId) && gridOverlay.Children.Contains(infoOverlayView))
            {
                // The info overlay comes off before the attachment upload, which is given the same
                // grid. The contains check limits this to the overlay shown above.
                gridOverlay.Children.Remove(infoOverlayView);
                await Task.Delay(100);
                await AttachmentManager.Instance.UploadAttachments(viewModel.QuickEntry.ObjectId, gridOverlay);
            }

            // When the message equals AddedToQueue, the entry was queued rather than sent, so the
            // local objects are kept for a later send.
            if (response.Success && response.Message != viewModel.AddedToQueue) viewModel.RemoveObjectsFromDatabase();

            // The alert is shown on the main thread. The page pops only after a success alert is
            // dismissed, so on failure the user stays on the page to retry.
            Device.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(
                    response.Success ? viewModel.InfoLabel : viewModel.Error,
                    response.Message,
                    "Ok",
                    null,
                    async (t, confirmed) =>
                    {
                        if (response.Success) await Navigation.PopAsync();
                    }
                );
            });

            //Hide Upload Results Overlay
            if (gridOverlay.Children.Contains(infoOverlayView)) gridOverlay.Children.Remove(infoOverlayView);

            BottomBar.Enable(true);
        }
        #endregion


        #region Body Parts
        public void OnCancel(object sender, EventArgs eventArgs)
        {
            gridBodyPartSelectionOverlay.IsVisible = false;
        }
        #endregion

        #region Attachments

        private void OnOpenAttachmentList(object sender, EventArgs eventArgs)
        {
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The busy flag covers building the overview page and pushing it.
                viewModel.IsBusy = true;

                // Let overview list create copy of attachments
                var overviewPage = new AttachmentOverviewListPage
                (
                    AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(viewModel.QuickEntry.ObjectId).ToList(),
                    typeof(RAttachment),
                    viewModel.QuickEntry.Id,
                    "acc_entry_details",
                    typeof(RIncidentManagementQuickEntry),
                    viewModel.QuickEntry.ObjectId,
                    false
                );

                await Navigation.PushAsync(overviewPage);

                viewModel.IsBusy = false;
            });
        }

        #endregion

        #region Places
        public void SetPlace(string placeObjectId)
        {
            RPlace place = DBManager.GetInstance().Find<RPlace>(placeObjectId);
            // The place-selected handler is reused by passing it a synthetic selection event that
            // carries the found place at index 0.
            OnPlaceSelected(null, new SelectedItemChangedEventArgs(place, 0));
        }
        #endregion

        #region Other Body Parts
        private void ShowOtherBodyParts()
        {
            // The flag and the overlay contents switch together, so the view model matches the
            // list being shown.
            viewModel.AreOtherBodyPartsVisible = true;
            SwitchToOtherBodyParts();
        }
        private void ShowBodyParts()
        {
            viewModel.AreOtherBodyPartsVisible = false;
            SwitchToBodyParts();
        }

        private void OnOtherBodyPartChanged(object sender, TextChangedEventArgs eventArgs)
        {
            // The icon turns green only when the text has non-whitespace content, the same blank
            // test AddOtherBodyPart applies.
            imgOtherBodyPart.Foreground = string.IsNullOrWhiteSpace(eventArgs.NewTextValue)
                ? Color.Gray : Color.Green;
        }
        private void OnAddOtherBodyPartTapped(object sender, EventArgs eventArgs)
        {
            AddOtherBodyPart(viewModel.OtherBodyPart);
        }

        private void OnOtherBodyPartCompleted(object sender, EventArgs eventArgs)
        {
            // The keyboard Completed event and the add tap share one path.
            AddOtherBodyPart(viewModel.OtherBodyPart);
        }

        public void SwitchToBodyParts()
        {
            // Only the standard list turns additional content on; SwitchToOtherBodyParts leaves
            // that setting as it was.
            listSelectionOverlay.ShowAdditionalContent(true);
            var result = IncidentManagementManager.Instance.GetBodyParts();
            listSelectionOverlay.InitializeAndShow(
                viewModel.SelectBodyPart,
                result,
                OnBodyPartSelected,
                isDeselectionButtonVisible: false,
                OnBodyPartCanceled
            );
        }

        public void SwitchToOtherBodyParts()
        {
            var result = IncidentManagementManager.Instance.GetOtherBodyParts();
            listSelectionOverlay.InitializeAndShow(
                viewModel.SelectBodyPart,
                result,
                OnBodyPartSelected,
                isDeselectionButtonVisible: false,
                OnBodyPartCanceled
            );
        }

        public void AddOtherBodyPart(string bodyPart)
        {
            // Blank input is ignored. A label that exactly matches an existing other body part,
            // compared case-sensitively, also returns without selecting anything.
            if (string.IsNullOrWhiteSpace(bodyPart)) return;

            // Check if body part has already been added

            if (IncidentManagementManager.Instance.GetOtherBodyParts().FirstOrDefault(i => i.labelDefault == bodyPart) != null) return;

            var model = new RIncidentManagementBodyPart()
            {
                id = Guid.NewGuid().ToString(),
                labelDefault = bodyPart,
                IsOtherBodyPart = true
            };
            var realm = DBManager.GetInstance();

            // The add is wrapped in the database's Write transaction.
            realm.Write(() =>
            {
                realm.Add(model);
            });

            // The input is cleared and the flag reset before the selection event fires.
            viewModel.OtherBodyPart = string.Empty;
            viewModel.AreOtherBodyPartsVisible = false;

            // Firing the overlay's selection event with the new model sends it down the same path
            // as a picked item.
            listSelectionOverlay.SendItemSelectedEvent(this, new SelectedItemChangedEventArgs(model, 0));
        }
        #endregion
    }
}
