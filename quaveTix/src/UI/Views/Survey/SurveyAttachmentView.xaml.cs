/*
 * Shows and edits the attachments of one survey answer. The constructor wraps the given
 * attachments in a view model that serves as the binding context, and keeps the answer ID, save
 * callback and read-only flag. A tap opens a confirmation dialog; confirming pushes an attachment
 * overview page that shares the same attachment collection and reports each add or remove back
 * through AttachmentsChanged. That method updates the list, reports the change to the save
 * callback and refreshes the displayed count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.Attachments.AttachmentsOverviewList;
using quaveTix.UI.ViewModel.Survey;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quaveTix.UI.Views.Survey
{
    public partial class SurveyAttachmentView : ContentView
    {
        /// <summary>
        /// Called with the answer ID, the affected attachment's object ID, and true for an add or
        /// false for a remove.
        /// </summary>
        readonly Action<string, string, bool> onSaveSurveyAttachmentUserResponse;
        readonly SurveyAttachmentViewModel viewModel;
        readonly string answerId;
        readonly bool isReadonly;

        /// <summary>
        /// Construct survey attachment view
        /// </summary>
        /// <param name="answerId">Current answer section ID</param>
        /// <param name="attachments">Current attachments in this view</param>
        /// <param name="onSaveSurveyAttachmentUserResponse">Save callback on Add/Remove Attachment</param>
        /// <param name="isReadonly">Create read only mode</param>
        public SurveyAttachmentView(string answerId, IList<RAttachment> attachments, Action<string, string, bool> onSaveSurveyAttachmentUserResponse, bool isReadonly)
        {
            InitializeComponent();

            this.answerId = answerId;
            this.onSaveSurveyAttachmentUserResponse = onSaveSurveyAttachmentUserResponse;
            this.isReadonly = isReadonly;

            // The view model wraps the passed attachment list, and the XAML bindings resolve
            // against it.
            viewModel = new SurveyAttachmentViewModel(attachments);
            BindingContext = viewModel;
        }

        private void OnAddAttachmentTapped(object sender, EventArgs args)
        {
            // Read-only mode changes only the dialog text, so read-only users still get a way to
            // open and view attachments.
            var alertTitle = isReadonly ? Localize.GetString("common_label_attachments") : Localize.GetString("common_label_add_attachment");
            var alertMessage = isReadonly ? Localize.GetString("survey_attachments_msg_readonly_open") : Localize.GetString("survey_add_attachment_msg");
            DependencyService.Get<IMessageHelper>().DisplayAlert(alertTitle,
             alertMessage,
             Localize.GetString("Yes"),
             Localize.GetString("Cancel"),
             Handle_AttachmentAddOrViewDialogSelection);
        }

        /// <summary>
        /// Handle possible remove on attachment from view
        /// </summary>
        /// <param name="attachment">Attachment to remove</param>
        public void RemoveAttachmentFromViewModel(RAttachment attachment)
        {
            // The Contains guard makes removing an absent attachment a no-op. Unlike
            // AttachmentsChanged, this path never calls the save callback.
            if (this.viewModel.Attachments.Contains(attachment))
            {
                this.viewModel.Attachments.Remove(attachment);
                this.viewModel.AttachmentCount = this.viewModel.Attachments.Count.ToString();
            }
        }

        async Task Handle_AttachmentAddOrViewDialogSelection(object sender, bool positiveSelection)
        {
            // Choosing Cancel ends here without navigating anywhere.
            if (!positiveSelection)
            {
                return;
            }

            // The page receives the view model's own collection, and its callback is wired to
            // AttachmentsChanged so that edits made there reach this view and the save callback.
            AttachmentOverviewListPage attachmentOverview = new AttachmentOverviewListPage(viewModel.Attachments, typeof(quaveTix.Models.survey.RSurveyUserResponse), AttachmentManager.GetAttachmentSurveyTempAreaId(), "tmpSurvey", isReadonly)
            {
                AttachmentChangedCallback = AttachmentsChanged
            };

            await Navigation.PushAsync(attachmentOverview);
            // The flag is set only after the push has completed.
            SurveyExecutionPage.ATTACHMENT_PAGE_ON_STACK = true;

            // If no attachment exists, we shall instantly a add new attachment
            if (!viewModel.Attachments.Any() && !isReadonly)
            {
                // With an empty list in editable mode, file selection opens at once, so the user
                // skips the empty overview.
                attachmentOverview.PerformFileOpenSelection(true);
            }
        }

        /// <summary>
        /// On attachments changed
        /// </summary>
        /// <param name="added">Attachment added or removed</param>
        /// <param name="surveyAttachmentObjectId">Affected attachment ObjectID</param>
        void AttachmentsChanged(bool added, string surveyAttachmentObjectId)
        {
            Logger.WriteLine("FilesSelectedOrChanged callback in survey attachment content view");
            RAttachment attachment = AttachmentManager.Instance.GetAttachmentFromObjectId(surveyAttachmentObjectId);
            // An object ID that resolves to no attachment changes nothing, though the count below
            // is still refreshed.
            if (null != attachment)
            {
                if (added)
                {
                    // Duplicate adds and removes of absent items are ignored, so the save callback
                    // fires only on a real change.
                    if (!viewModel.Attachments.Contains(attachment))
                    {
                        viewModel.Attachments.Add(attachment);
                        onSaveSurveyAttachmentUserResponse?.Invoke(this.answerId, surveyAttachmentObjectId, true);
                    }
                }
                else
                {
                    if (viewModel.Attachments.Contains(attachment))
                    {
                        viewModel.Attachments.Remove(attachment);
                        onSaveSurveyAttachmentUserResponse?.Invoke(this.answerId, surveyAttachmentObjectId, false);
                    }
                }
            }

            // The count is stored as text. For example, three attachments become "3".
            viewModel.AttachmentCount = viewModel.Attachments.Count.ToString();
        }
    }
}
