/*
 * Creates or edits a single measure record and uploads it. The constructor builds the view model,
 * links the validation of the interval, lead time and date fields, and ties any passed attachments
 * to the measure's object id. The first appearance loads either default or stored values. After
 * that, the bottom bar opens the attachment list or starts the save-and-upload path: validation,
 * an optional control question, saving, the upload through MeasureManager, then the attachment
 * upload and a final alert that closes the page. The place, person and list selection overlays all
 * share gridOverlay, and the info overlay is shown there while uploading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Manager.Api.Response;
using quaveTix.Models;
using quaveTix.Models.Measures;
using quaveTix.UI.ViewModel;
using quaveTix.UI.Views.Attachments.AttachmentsOverviewList;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.CustomViews.Lists;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Measures
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeasurePage : SEContentPage
    {
        private readonly MeasureViewModel viewModel;
        /// <summary>
        /// Holds a single caller-supplied callback. Upload invokes it after each request with the
        /// object id, the success flag and whether the action was a create.
        /// </summary>
        private Action<string, bool, bool> uploadFinishedCallback;
        /// <summary>
        /// Stays false until the first load finishes. Later appearances, such as returning from the
        /// attachment page, only refresh the busy flag and the badge, so user edits are not
        /// overwritten.
        /// </summary>
        private bool pageAlreadyAppeared;
        /// <summary>
        /// Index returned by BottomBar.AddAsyncItem, needed to address the attachment badge later.
        /// </summary>
        private int attachmentMenuItemIndex;
        private readonly InfoOverlayView infoOverlayView;
        /// <summary>
        /// One list overlay serves both the unit lists and the progress list, and it reads the
        /// tapped view through SetSender to know which field to fill.
        /// </summary>
        private readonly ListSelectionOverlayContentView listSelectionOverlay;
        private readonly UserSelectionContentView personSelectionContentView;
        private readonly PlaceSelectionOverlayContentView placeSelectionOverlayContentView;

        public MeasurePage(string measureObjectId = "", List<RAttachment> attachments = null, string area = "common",
            int areaId = 1, bool isReadonly = false, string placeObjectId = null) : base(true, true)
        {
            InitializeComponent();

            HideConnectivityStatusToolbarItem();
            EnableQueueMessage(false);

            viewModel = new MeasureViewModel(measureObjectId, area, areaId, isReadonly, placeObjectId);
            BindingContext = viewModel;
            // The title follows the mode the view model settles on from the constructor arguments.
            Title = viewModel.CurrentMode == MeasureViewModel.Mode.Create
                ? viewModel.LabelCreate
                : viewModel.LabelEdit;

            // All selection overlays are hosted in gridOverlay, the same grid that Upload uses for
            // the info overlay.
            listSelectionOverlay = new ListSelectionOverlayContentView(gridOverlay);
            personSelectionContentView = new UserSelectionContentView(gridOverlay);
            placeSelectionOverlayContentView =
                new PlaceSelectionOverlayContentView(PlaceManager.PlaceModule.measures, gridOverlay);
            placeSelectionOverlayContentView.ShowMostSearchedListButton(true);

            infoOverlayView = new InfoOverlayView();
            infoOverlayView.SetRowSpan(2);

            // The five interval fields are linked because OnValidateIntervalAndLeadTime compares
            // lead time against interval using both units and the interval type. A change in one
            // field can therefore make another field valid or invalid.
            entryIntervalType.AddValidationDependency(entryInterval);
            entryIntervalType.AddValidationDependency(entryIntervalUnit);
            entryIntervalType.AddValidationDependency(entryLeadTime);
            entryIntervalType.AddValidationDependency(entryLeadTimeUnit);

            entryInterval.AddValidationDependency(entryIntervalUnit);
            entryInterval.AddValidationDependency(entryLeadTime);
            entryInterval.AddValidationDependency(entryLeadTimeUnit);

            entryIntervalUnit.AddValidationDependency(entryInterval);
            entryIntervalUnit.AddValidationDependency(entryLeadTime);
            entryIntervalUnit.AddValidationDependency(entryLeadTimeUnit);

            entryLeadTime.AddValidationDependency(entryLeadTimeUnit);
            entryLeadTime.AddValidationDependency(entryInterval);
            entryLeadTime.AddValidationDependency(entryIntervalUnit);

            entryLeadTimeUnit.AddValidationDependency(entryLeadTime);
            entryLeadTimeUnit.AddValidationDependency(entryInterval);
            entryLeadTimeUnit.AddValidationDependency(entryIntervalUnit);

            // The two dates are linked both ways because OnValidateProtocolControlDate compares
            // the control date with the execution date.
            entryExecutionDate.AddValidationDependency(entryProtocolControlDate);

            entryProtocolControlDate.AddValidationDependency(entryExecutionDate);

            // When the measure area has no relation type in the map, an empty relation type is
            // passed instead of failing the lookup.
            string relationType = AttachmentManager.MeasureAttachmentRelationTypes.ContainsKey(viewModel.MeasureArea) ? AttachmentManager.MeasureAttachmentRelationTypes[viewModel.MeasureArea] : string.Empty;
            AttachmentManager.Instance.AssignRelatedObjectIdToAttachments(attachments, viewModel.MeasureObjectId, typeof(RMeasureDetail), relationType);

            SetupBottomBar();

        }

        public void SetUploadFinishedCallback(Action<string, bool, bool> callback)
        {
            uploadFinishedCallback = callback;
        }

        private void SetupBottomBar()
        {
            // The attachment item is always added and its badge starts at "0" until
            // UpdateAttachmentCount runs on appearance. The check item is added only for editable
            // measures, so a read-only page cannot start an upload.
            attachmentMenuItemIndex = BottomBar.AddAsyncItem("ic_attach_file_white", OnPushAttachmentPage);
            BottomBar.AddBadge(attachmentMenuItemIndex, "0");

            if (!viewModel.IsReadOnly)
            {
                BottomBar.AddItem("ic_check_white_24dp", OnPrepareUpload);
            }
        }

        private void UpdateAttachmentCount()
        {
            // Counts the attachments currently related to the measure's object id, so the badge
            // also reflects attachments added on the attachment page.
            int attachmentCount =
                AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(viewModel.MeasureObjectId).Count();
            BottomBar.SetBadge(attachmentMenuItemIndex, attachmentCount.ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (pageAlreadyAppeared)
            {
                viewModel.IsBusy = false;
                UpdateAttachmentCount();
                return;
            }

            // The first load runs on the main thread and is not awaited, so OnAppearing returns
            // before the values are set. pageAlreadyAppeared is set only after SetDefaultValues or
            // SetValuesFromMeasure has completed.
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (viewModel.CurrentMode == MeasureViewModel.Mode.Create)
                {
                    viewModel.SetDefaultValues();
                }
                else if (viewModel.CurrentMode == MeasureViewModel.Mode.Edit)
                {
                    await viewModel.SetValuesFromMeasure();
                }

                pageAlreadyAppeared = true;
                viewModel.IsBusy = false;
                UpdateAttachmentCount();
            });
        }

        private async Task OnPushAttachmentPage()
        {
            // Without a relation type for the area, only a toast is shown and no attachment page
            // is opened.
            if (!AttachmentManager.MeasureAttachmentRelationTypes.ContainsKey(viewModel.MeasureArea))
            {
                DependencyService.Get<IMessageHelper>().DisplayToast("Related type not found for: " + viewModel.MeasureArea, true);
                return;
            }

            string relationType = AttachmentManager.MeasureAttachmentRelationTypes[viewModel.MeasureArea];

            string measureObjectId = viewModel.MeasureObjectId;
            // The attachment list opens read-only when the measure is read-only or when
            // IsLegalDbMeasure is true.
            var attachmentPage = new AttachmentOverviewListPage(
                AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(measureObjectId).ToList(),
                typeof(RAttachment),
                viewModel.MeasureId,
                relationType,
                typeof(RMeasureDetail),
                measureObjectId,
                viewModel.IsReadOnly || viewModel.IsLegalDbMeasure,
                false);

            await Navigation.PushAsync(attachmentPage);
        }

        private void OnPrepareUpload()
        {
            // When the mandatory fields do not validate, nothing is saved or uploaded.
            if (!AreMandatoryFieldsValid())
            {
                return;
            }

            // With complete progress, the user picks whether to record execution together with
            // control, and OnControlStateSelected continues from there. Otherwise the measure is
            // saved with false for that choice and uploaded straight away.
            if (viewModel.IsProgressComplete)
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelControlStatusAlertTitle,
                    viewModel.LabelExecutionAndControlMessage,
                    viewModel.LabelRecordExecutionAndControl,
                    viewModel.LabelRecordExecution, OnControlStateSelected);
            }
            else
            {
                viewModel.SaveMeasure(false);
                viewModel.UpdateDashboardItem();
                Upload();
            }
        }

        private void OnControlStateSelected(bool isPositive)
        {
            // The alert's answer goes straight to SaveMeasure, followed by the same dashboard
            // update and upload as the direct path in OnPrepareUpload.
            viewModel.SaveMeasure(isPositive);
            viewModel.UpdateDashboardItem();

            Upload();
        }

        private void Upload()
        {
            // Without an object id there is nothing to send. Only an error alert is shown, and the
            // upload callback is not invoked.
            if (string.IsNullOrWhiteSpace(viewModel.MeasureObjectId))
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, viewModel.LabelUploadError,
                    viewModel.LabelOk);
                return;
            }

            // Create mode sends "create" and every other mode sends "save". The same string later
            // decides the third callback argument.
            string action = viewModel.CurrentMode == MeasureViewModel.Mode.Create ? "create" : "save";
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The bottom bar is disabled for the whole request so the upload cannot be started
                // twice, and it is re-enabled at the end on both outcomes.
                BottomBar.Enable(false);

                if (!gridOverlay.Children.Contains(infoOverlayView))
                {
                    infoOverlayView.ViewModel.InfoText = viewModel.BusyMessage;
                    gridOverlay.Children.Add(infoOverlayView);
                    // The short delay lets the info overlay appear before the awaited request
                    // begins.
                    await Task.Delay(100);
                }

                SamResponse response =
                    await MeasureManager.Instance.Update(viewModel.MeasureObjectId, action, null, false);
                if (response.Success)
                {
                    // Attachment upload //
                    if (AttachmentManager.Instance.AreNotUploadedAttachmentsExistent(response.ObjectId))
                    {
                        // The info overlay is taken down before the attachment upload, which
                        // receives gridOverlay itself.
                        if (gridOverlay.Children.Contains(infoOverlayView))
                        {
                            gridOverlay.Children.Remove(infoOverlayView);
                            await Task.Delay(100);
                        }
                        
                        await AttachmentManager.Instance.UploadAttachments(response.ObjectId, gridOverlay);
                        
                        // Local attachment records are removed only when the response message is
                        // not the localized "added_to_queue" text, so queued uploads keep their
                        // local copies.
                        if (response.Message != LocalizationPortableLib.Localize.GetString("added_to_queue"))
                        {
                            AttachmentManager.Instance.RemoveRealmAttachmentAfterUpload(response.ObjectId);
                        }
                    }

                    // Adopts the object id from the response, so the callback and any later upload
                    // use that id.
                    viewModel.MeasureObjectId = response.ObjectId;

                    // The alert says "queued" or "success" depending on the response message.
                    // Dismissing it clears ModulePage.GotRemoteData and pops this page on the main
                    // thread.
                    DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelInfo,
                        response.Message == viewModel.LabelAddedToQueue
                            ? viewModel.LabelAddedToQueue
                            : viewModel.LabelUploadSuccess,
                        viewModel.LabelOk, string.Empty,
                        async (object t, bool posAction) =>
                        {
                            await MainThread.InvokeOnMainThreadAsync(async () =>
                            {
                                ModulePage.GotRemoteData = false;
                                await Navigation.PopAsync();
                            });
                        });
                    
                }
                else
                {
                    // On failure the page stays open with the user's input, and only an error
                    // alert is shown.
                    DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError,
                        viewModel.LabelUploadError,
                        viewModel.LabelOk, string.Empty);
                }

                // Runs on success and on failure, right after the alert is displayed, because
                // DisplayAlert is not awaited here. On success the third argument is true only
                // when the action was "create".
                uploadFinishedCallback?.Invoke(viewModel.MeasureObjectId, response.Success,
                    action == "create");

                if (gridOverlay.Children.Contains(infoOverlayView))
                {
                    gridOverlay.Children.Remove(infoOverlayView);
                }

                BottomBar.Enable(true);
            });
        }

        #region Selection Tapped

        private void OnPlaceSelectionTapped(object sender, EventArgs arg)
        {
            placeSelectionOverlayContentView.Show(OnPlaceSelected, true);
        }

        private void OnPlaceSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // A null item or one that is not an RPlace clears the place with an empty RPlace.
            viewModel.Place = eventArgs.SelectedItem as RPlace ?? new RPlace();
        }


        private void OnPersonSelectionTapped(object sender, EventArgs arg)
        {
            // The tapped view's ClassId identifies which person field (initiator, responsible,
            // executive or control) is being chosen.
            string personSelectionType = (sender as View)?.ClassId;
            UserManager.UserType excludedType = UserManager.UserType.Internal;

            //EVE-2186 - Allow role-selection anytime but initiator
            if (personSelectionType != viewModel.ClassIdPersonInitiator && viewModel.AllowRoleSelection)
            {
                // Internal users are always excluded. Roles are excluded as well for any field
                // other than the initiator, but only when AllowRoleSelection is true; the OR
                // combines both exclusions in one value.
                excludedType |= UserManager.UserType.Role;
            }

            personSelectionContentView.Show(OnPersonSelected, viewModel.UserFilter, excludedType,
                personSelectionType != null && personSelectionType != viewModel.ClassIdPersonInitiator);

            // OnPersonSelected reads ClassId from its sender, so the tapped view is handed to the
            // overlay here.
            personSelectionContentView.SetSender(sender);
        }

        private void OnPersonSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            string personSelectionType = (sender as View)?.ClassId;

            // A missing ClassId leaves every person field unchanged.
            if (string.IsNullOrWhiteSpace(personSelectionType))
            {
                return;
            }

            // initial deselect
            RUsers personModel = new RUsers();

            // A null or non-RUsers item keeps the empty RUsers, which clears the chosen field.
            if (eventArgs?.SelectedItem is RUsers model)
            {
                // selected user
                personModel = model;
            }

            if (personSelectionType == viewModel.ClassIdPersonInitiator)
            {
                viewModel.PersonInitiator = personModel;
            }
            else if (personSelectionType == viewModel.ClassIdPersonResponsible)
            {
                viewModel.PersonResponsible = personModel;
            }
            else if (personSelectionType == viewModel.ClassIdPersonExecutive)
            {
                viewModel.PersonExecutive = personModel;
                // Only the executive field records that it was changed. The other roles just take
                // the new value.
                viewModel.WasPersonExecutiveChanged = true;
            }
            else if (personSelectionType == viewModel.ClassIdPersonControl)
            {
                viewModel.PersonControl = personModel;
            }
        }

        private void OnIntervalUnitSelectionTapped(object sender, EventArgs e)
        {
            // The sender is stored so OnIntervalUnitSelected can tell, from its ClassId, whether
            // the lead time, interval or control interval unit was tapped.
            listSelectionOverlay.InitializeAndShow(viewModel.LabelUnit, viewModel.IntervalUnitLocalizations,
                OnIntervalUnitSelected);
            listSelectionOverlay.SetSender(sender);
        }

        private void OnIntervalUnitSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // Non-string items are ignored. An unrecognized ClassId also changes nothing.
            if (!(eventArgs?.SelectedItem is string selectedUnit))
            {
                return;
            }

            string entryIntervalUnitClassIdType = (sender as View)?.ClassId;

            if (entryIntervalUnitClassIdType == viewModel.ClassIdIntervalLeadTime)
            {
                viewModel.LeadTimeUnit = selectedUnit;
            }
            else if (entryIntervalUnitClassIdType == viewModel.ClassIdIntervalTime)
            {
                viewModel.IntervalUnit = selectedUnit;
            }
            else if (entryIntervalUnitClassIdType == viewModel.ClassIdIntervalControlTime)
            {
                viewModel.ControlIntervalUnit = selectedUnit;
            }
        }

        #endregion Selection Tapped

        private bool OnValidateIntervalAndLeadTime(object value)
        {
            // A negative lead time is always invalid. For FIXED or REGULAR interval types, the
            // lead time must also be shorter than the interval, and the hint message is shown
            // whenever it is not.
            bool isValid = viewModel.LeadTime >= 0;

            string leadingStringValue = RMeasureDetail.GetIntervalTypeFromLocalization(viewModel.IntervalType);

            if (leadingStringValue == "FIXED" ||
                leadingStringValue == "REGULAR")
            {
                // Warnzeit muss kürzer sein als das Intervall, wenn Intervall-Typ FIXED oder REGULAR ist und nicht SINGLE
                bool isLeadTimeLessInterval = IsLeadTimeLessInterval();
                viewModel.IsLeadTimeMessageVisible = !isLeadTimeLessInterval;

                return isLeadTimeLessInterval && isValid;
            }

            // Other interval types only need a non-negative lead time, and the hint is hidden.
            viewModel.IsLeadTimeMessageVisible = false;
            return isValid;
        }

        /// <summary>
        /// Both values are scaled by their unit factor before comparing, so different units are
        /// compared on one scale. For example, with equal unit factors, interval 2 and lead time 2
        /// give 2 &lt; 2, which is false, so validation fails. A lead time of 1 passes.
        /// </summary>
        private bool IsLeadTimeLessInterval()
        {
            int interval = viewModel.Interval;
            int leadTime = viewModel.LeadTime;

            string intervalUnit = RMeasureDetail.GetIntervalUnitFromLocalization(viewModel.IntervalUnit);
            string leadTimeUnit = RMeasureDetail.GetIntervalUnitFromLocalization(viewModel.LeadTimeUnit);

            interval *= RMeasureDetail.GetIntervalUnitFactor(intervalUnit);

            int computedLeadTimeDays = leadTime * RMeasureDetail.GetIntervalUnitFactor(leadTimeUnit);

            return computedLeadTimeDays < interval;
        }

        private void OnProgressSelectionTapped(object sender, EventArgs eventArgs)
        {
            // The progress list is opened without a search bar, and no sender is set, because only
            // one progress field exists.
            listSelectionOverlay.ShowSearchBar(false);
            listSelectionOverlay.InitializeAndShow(viewModel.LabelProtocolExecutionProgress,
                RMeasureDetail.Progresses,
                OnProgressSelected);
        }

        private void OnProgressSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // Only int items are accepted. Any progress above zero moves the status to in work,
            // while a progress of zero leaves the status unchanged.
            if (eventArgs?.SelectedItem is int selectedItem)
            {
                viewModel.Progress = selectedItem;

                if (viewModel.Progress > 0)
                {
                    viewModel.ProgressStatus = RMeasureDetail.ProgressStatusInWork;
                }

                if (viewModel.IsProgressComplete)
                {
                    // Once progress is complete, the form scrolls to the control person entry.
                    ScrollToElement(measureFormScrollView, entryProtocolPersonControl);
                }
            }
        }

        private bool OnValidateExecutionDate(object value)
        {
            // The execution date may be today or earlier, never in the future.
            return viewModel.ExecutionDate <= DateTime.Today;
        }

        private bool OnValidateProtocolControlDate(object value)
        {
            // The control date must lie between the execution date and today, both inclusive. For
            // example, with execution on the 3rd and today the 10th, the 3rd through the 10th are
            // valid.
            return viewModel.ProtocolControlDate >= viewModel.ExecutionDate &&
                   viewModel.ProtocolControlDate <= DateTime.Today;
        }

        private void DeclineSwitchTapped(object sender, EventArgs e)
        {
            // Declining resets progress to zero and marks the measure declined. Switching decline
            // off returns the status to in work but keeps progress at zero.
            if (viewModel.DeclineSwitchIsActive)
            {
                viewModel.Progress = 0;
                viewModel.ProgressStatus = RMeasureDetail.ProgressStatusDeclined;
            }
            else
            {
                viewModel.ProgressStatus = RMeasureDetail.ProgressStatusInWork;
            }
        }

        private void ControlSwitchTapped(object sender, EventArgs e)
        {
            // The control switch marks the measure done when IsResultOk is true, and otherwise
            // returns it to in work.
            viewModel.ProgressStatus = viewModel.IsResultOk ? RMeasureDetail.ProgressStatusDone : RMeasureDetail.ProgressStatusInWork;
        }
    }
}
