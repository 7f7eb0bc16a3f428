/*
 * Shows and edits one inspection maintenance log, loading it through the view model the first time
 * the page appears and naming the page after the object. The bottom bar has two actions: one opens
 * the attachment list, the other saves the log locally and then uploads it and any attachments not
 * yet uploaded. A wait overlay covers the page while the save and upload run. The busy flag set in
 * the constructor stays on until the first successful load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using quaveTix.Core;
using quaveTix.Manager.Api.Response;
using quaveTix.UI.ViewModel.Inspection;
using quaveTix.UI.Views.Attachments.AttachmentsOverviewList;
using quaveTix.UI.Views.CustomViews;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace quaveTix.UI.Views.Inspection
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InspectionMaintenanceLogDetailsPage : SEContentPage
	{
		private readonly InspectionMaintenanceLogDetailsViewModel viewModel;

		private InfoOverlayView infoOverlayView;

		private int attachmentMenuItemIndex;

		/// <summary>
		/// Makes the load run only once, so later appearances, such as returning from the
		/// attachment page, only refresh the title and the badge.
		/// </summary>
		private bool isPageInitialized = false;
		public InspectionMaintenanceLogDetailsPage(int id) : base(true, true)
		{
			InitializeComponent();
			HideConnectivityStatusToolbarItem();

			viewModel = new InspectionMaintenanceLogDetailsViewModel(id);
			BindingContext = viewModel;

			infoOverlayView = new InfoOverlayView();

			viewModel.IsBusy = true;

			SetupBottomBar();

		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			if (!isPageInitialized)
			{
				// If loading fails, an alert is shown and the page is popped once it is dismissed;
				// the flag stays false and IsBusy stays true.
				if (!await viewModel.LoadMaintenanceLog())
				{
                    DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, viewModel.LabelErrorLoadingData, viewModel.LabelOk, null, confirmed =>
                    {
                        MainThread.InvokeOnMainThreadAsync(async () => { await Navigation.PopAsync(); });
                    });
					return;
				}

				isPageInitialized = true;
			}

			Title = viewModel.ObjectName;
			// Runs on every appearance, so attachments added on the pushed attachment page show in
			// the badge after returning.
			UpdateAttachmentCount();
			viewModel.IsBusy = false;
		}

		private void SetupBottomBar()
		{
			// The index is kept so UpdateAttachmentCount can change this badge later; the badge
			// shows "0" until the first count.
			attachmentMenuItemIndex = BottomBar.AddAsyncItem("ic_attach_file_white", OnPushAttachmentPage);
			BottomBar.AddBadge(attachmentMenuItemIndex, "0");
			BottomBar.AddAsyncItem("ic_check_white_24dp", OnUpload);
		}

		private void UpdateAttachmentCount()
		{
			BottomBar.SetBadge(attachmentMenuItemIndex, AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(viewModel.RealmObjectId).Count().ToString());
		}
		private bool OnValidateDurationHours(object value)
		{
			int durationHours;
			// Accepts any value whose text parses as an int of zero or more; "-1" and "1.5" fail,
			// "0" passes.
			return value != null && int.TryParse(value.ToString(), out durationHours) && !(durationHours < 0);
		}

		private bool OnValidateOperatingHours(object value)
		{
			int operatingHours;
			// The reading must not fall below OldOperatingHours; with 120 stored, "118" fails and
			// sets the invalid-entry message, while "120" passes.
			var isValid = value != null && int.TryParse(value.ToString(), out operatingHours) && !(operatingHours < viewModel.OldOperatingHours);

			if (!isValid)
			{
				SetInvalidEntryMessage(viewModel.LabelInvalidOperatingHours);
			}

			return isValid;
		}
		private async Task OnPushAttachmentPage()
		{
			viewModel.IsBusy = true;
			var attachmentsOverviewListPage = new AttachmentOverviewListPage(AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(viewModel.RealmObjectId).ToList(), typeof(RAttachment), viewModel.Id, AttachmentManager.InspectionMaintenanceLogType, typeof(RInspectionMaintenanceLogDetails), viewModel.RealmObjectId, false, false);
			await Navigation.PushAsync(attachmentsOverviewListPage);
			viewModel.IsBusy = false;
		}
		private async Task OnUpload()
		{
			// Stops before the overlay is added, so an invalid form never shows the wait screen.
			if (!AreMandatoryFieldsValid())
			{
				ResetInvalidEntryMessage();
				return;
			}

			if (!gridOverlay.Children.Contains(infoOverlayView))
			{
				infoOverlayView.ViewModel.InfoText = viewModel.LabelPleaseWait;
				gridOverlay.Children.Add(infoOverlayView);
				// The short pause lets the overlay render before the save and upload start.
				await Task.Delay(100);
			}

			if (await viewModel.SaveMaintenanceLog())
			{
				// Upload finds the log by its realm id, so it only runs after the save succeeds.
				var response = await InspectionMaintenanceLogManager.Instance.Upload(viewModel.RealmObjectId, false);
				if (response.Success)
				{
					// The overlay is removed here because the attachment upload is given
					// gridOverlay itself.
					if (gridOverlay.Children.Contains(infoOverlayView))
					{
						gridOverlay.Children.Remove(infoOverlayView);
					}

					// Check if attachments are existent and upload them
					if (AttachmentManager.Instance.AreNotUploadedAttachmentsExistent(viewModel.RealmObjectId))
					{
						await AttachmentManager.Instance.UploadAttachments(viewModel.RealmObjectId, gridOverlay);
					}

					DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelInfo, viewModel.LabelUploadSuccessful, viewModel.LabelOk, null, confirmed =>
					{
						MainThread.InvokeOnMainThreadAsync(async () =>
						{ 
							ModulePage.GotRemoteData = false; 
							await Navigation.PopAsync();
						});
					});
				}
				else
				{
					DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, response.Message, viewModel.LabelOk);
				}
			}
			else
			{
				DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, viewModel.LabelDatabaseError, viewModel.LabelOk);
			}

			// Also clears the overlay on the save-failure and upload-failure paths, which don't
			// remove it earlier.
			if (gridOverlay.Children.Contains(infoOverlayView))
			{
				gridOverlay.Children.Remove(infoOverlayView);
			}
		}
	}
}
