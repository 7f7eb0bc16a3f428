/*
 * Lets a user create or edit a suggestion in terminal mode and then submit it. The constructor
 * binds the view model and loads the suggestion. It links any passed attachments to that
 * suggestion and builds a bottom bar with an attachment button, whose badge shows the count, and a
 * submit button. OnAppearing loads stored attachments once for an edit, and otherwise only
 * refreshes the badge. Submitting asks through a dialog which status to save, writes the
 * suggestion to the database, uploads it with its pending attachments, reports the result and
 * closes the page on success.
 */
using LocalizationPortableLib;
using Realms;
using quaveTix.Core;
using static quaveTix.Core.PlaceManager;
using quaveTix.Manager.Api.Response;
using quaveTix.Manager.data;
using quaveTix.Models.suggestion;
using quaveTix.UI.ViewModel.TerminalMode;
using quaveTix.UI.Views.Attachments.AttachmentsOverviewList;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.CustomViews.Lists;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TerminalSuggestionPage : SEContentPage
    {
        /// <summary>
        /// Also serves as the BindingContext; every handler reads and writes the suggestion through
        /// it.
        /// </summary>
        private readonly TerminalSuggestionViewModel viewModel;

        /// <summary>
        /// One instance serves the category, estimated costs type and estimated saving type lists;
        /// each InitializeAndShow call supplies its own title, items and selection callback.
        /// </summary>
        private readonly ListSelectionOverlayContentView listSelectionOverlay;

        private readonly InfoOverlayView infoOverlayView;

        /// <summary>
        /// Its module is fixed in the constructor: kvp when IsNotTerminalModeOn is true, kvp_admin
        /// otherwise.
        /// </summary>
        private readonly PlaceSelectionOverlayContentView placeSelectionOverlayContentView;

        // Is used to prevent page reload from db if app goes in background and back
        private bool pageAlreadyAppeared = false;

        /// <summary>
        /// Set by SetupBottomBar from AddAsyncItem; UpdateAttachmentCount needs it to target the
        /// right badge.
        /// </summary>
        private int attachmentMenuItemIndex;

        #region Constructor
        /// <summary>
        /// A blank or whitespace suggestionObjectId gives the new-suggestion title, and any other
        /// value gives the edit title. OnAppearing later compares against that edit title.
        /// </summary>
        public TerminalSuggestionPage(TerminalSuggestionViewModel terminalSuggestionViewModel, List<RAttachment> attachments = null, string suggestionObjectId = null) : base(true, true)
        {
            InitializeComponent();

            HideConnectivityStatusToolbarItem();

            viewModel = terminalSuggestionViewModel;
            BindingContext = viewModel;

            // Set title
            Title = string.IsNullOrWhiteSpace(suggestionObjectId) ? Manager.data.LabelManager.Instance.GetLabel<quaveTix.Models.Labels.RSuggestionLabels>("UserCenterQSNewSuggestion") : Localize.GetString("terminal_mode_edit_suggestion_title");

            // Initialize listSelection control
            listSelectionOverlay = new ListSelectionOverlayContentView(gridOverlay);

            // Setting suggestion, SuggestionObjectId set if edit mode
            viewModel.SetSuggestion(suggestionObjectId);

            #region Place selection

            // Place selection overlay
            PlaceModule placeSelectionModule = GlobalSettings.Instance.IsNotTerminalModeOn ? PlaceModule.kvp : PlaceModule.kvp_admin;
            placeSelectionOverlayContentView = new PlaceSelectionOverlayContentView(placeSelectionModule, gridOverlay);

            #endregion

            // InfoOverlay
            infoOverlayView = new InfoOverlayView();

            // Stays true until OnAppearing finishes and sets it back to false.
            viewModel.IsBusy = true;
            // Must follow SetSuggestion, because it reads viewModel.Suggestion.ObjectId to link
            // the passed attachments to this suggestion.
            AttachmentManager.Instance.AssignRelatedObjectIdToAttachments(attachments, viewModel.Suggestion.ObjectId, typeof(RSuggestion), "kvp_user");

            infoOverlayView.SetRowSpan(2);

            EnableQueueMessage(false);

            SetupBottomBar();
        }
        #endregion

        #region Setup methods
        private void SetupBottomBar()
        {
            // The badge starts at "0"; the real count is set when the page appears.
            attachmentMenuItemIndex = BottomBar.AddAsyncItem("ic_attach_file_white", OnOpenAttachmentList);
            BottomBar.AddBadge(attachmentMenuItemIndex, "0");

            BottomBar.AddItem("ic_check_white_24dp", OnSubmitSuggestion);
        }
        #endregion

        #region System methods
        private void UpdateAttachmentCount()
        {
            // Counts attachments linked by the suggestion's ObjectId; for example, three linked
            // attachments give the badge text "3".
            int attachmentCount = AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(viewModel.Suggestion.ObjectId).Count();
            BottomBar.SetBadge(attachmentMenuItemIndex, attachmentCount.ToString());
        }

        #endregion

        #region AsyncMethods

        /// <summary>
        /// Does nothing without a suggestion; otherwise loads attachments by ObjectId and usId
        /// before recounting the badge.
        /// </summary>
        private async Task FillForm()
        {
            if (viewModel.Suggestion != null)
            {
                await AttachmentManager.Instance.Load(viewModel.Suggestion.ObjectId, viewModel.Suggestion.usId, "kvp_user", true);

                UpdateAttachmentCount();
            }
        }

        private async Task OnOpenAttachmentList()
        {
            // If usId is null or not numeric, TryParse leaves suggestionUSNumber at 0, and 0 is
            // passed on to the overview page.
            int.TryParse(viewModel.Suggestion.usId, out int suggestionUSNumber);

            var objectId = viewModel.Suggestion.ObjectId;

            var list = AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(objectId).ToList();

            var attachmentsOverviewListPage = new AttachmentOverviewListPage(list, typeof(RAttachment),
                suggestionUSNumber, "kvp_user", typeof(RSuggestion), objectId, false, false);

            // When this page shows again after the overview, pageAlreadyAppeared is true, so
            // OnAppearing only recounts the badge.
            await Navigation.PushAsync(attachmentsOverviewListPage);
        }

        private void OnEntryCategoryTapped(object sender, EventArgs eventArgs)
        {
            listSelectionOverlay.InitializeAndShow(viewModel.LabelCategory, viewModel.Categories, OnCategorySelected);
        }

        private void OnCategorySelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // Null event args or an item of another type leave the current category unchanged.
            if (eventArgs?.SelectedItem is RSuggestionCategory category)
            {
                viewModel.Category = category;
            }
        }
        private void OnEntryPlaceTapped(object sender, EventArgs eventArgs)
        {
            placeSelectionOverlayContentView.Show(OnPlaceSelected);
        }

        private void OnPlaceSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            if (eventArgs.SelectedItem == null)
            {
                return;
            }

            // A non-null item that is not an RPlace sets Place to null through the as cast.
            viewModel.Place = eventArgs.SelectedItem as RPlace;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Both buttons stay disabled until the load or recount below completes.
            BottomBar.Enable(false);
            viewModel.IsBusy = true;

            // Edit mode is recognised by the title matching the localized edit title set in the
            // constructor. Later appearances, such as a return from the background, only refresh
            // the badge.
            if (!pageAlreadyAppeared && Title == Localize.GetString("terminal_mode_edit_suggestion_title"))
            {
                await FillForm();
            }
            else
            {
                UpdateAttachmentCount();
            }

            viewModel.IsBusy = false;

            pageAlreadyAppeared = true;

            BottomBar.Enable(true);
        }

        private void OnSubmitSuggestion()
        {
            // Nothing happens when AreMandatoryFieldsValid returns false.
            if (AreMandatoryFieldsValid())
            {
                ShowSelectionDialog();
            }
        }

        private void ShowSelectionDialog()
        {
            // Subscribing before DisplayAlert lets the answer reach OnDialogSelection, which
            // unsubscribes itself so that repeated submits don't stack handlers.
            DependencyService.Get<IMessageHelper>().AlertDialogOptionSelected += OnDialogSelection;
            DependencyService.Get<IMessageHelper>().DisplayAlert(
                Localize.GetString("measure_control_status_alert_title"),
                Localize.GetString("suggestion_selection_title"),
                Localize.GetString("suggestion_save"),
                Localize.GetString("suggestion_submit"));
        }

        private void OnDialogSelection(object sender, bool positiveActionSelected)
        {
            DependencyService.Get<IMessageHelper>().AlertDialogOptionSelected -= OnDialogSelection;
            // A positive choice saves with status INWORK and a negative one with OPEN. A failed
            // save shows a database error toast and skips the upload.
            if (!viewModel.SaveSuggestionToDatabase(positiveActionSelected ? "INWORK" : "OPEN"))
            {
                DependencyService.Get<IMessageHelper>().DisplayToast(Localize.GetString("common_message_database_error"));
                return;
            }
            UploadSuggestion();
        }

        private void UploadSuggestion()
        {
            if (viewModel.Suggestion != null)
            {
                // Runs on the main thread because it changes gridOverlay children and the bottom
                // bar; the bar stays disabled until the upload and result dialog are handled.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    BottomBar.Enable(false);

                    // Adds the info overlay with the busy message only if it is absent; the 100 ms
                    // delay yields before the upload starts.
                    if (!gridOverlay.Children.Contains(infoOverlayView))
                    {
                        infoOverlayView.ViewModel.InfoText = viewModel.BusyMessage;
                        gridOverlay.Children.Add(infoOverlayView);
                        await Task.Delay(100);
                    }

                    IEnumerable<RAttachment> attachments = Enumerable.Empty<RAttachment>();
                    // Attachments are passed only when some linked attachment is not yet uploaded;
                    // otherwise an empty sequence is sent.
                    if (AttachmentManager.Instance.AreNotUploadedAttachmentsExistent(viewModel.Suggestion.ObjectId))
                    {
                        attachments = AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(viewModel.Suggestion.ObjectId);
                    }

                    SamResponse samResponse = await SuggestionManager.Instance.Upload(viewModel.Suggestion.ObjectId, attachments, false);

                    if (samResponse.Success)
                    {
                        // Re-reads the suggestion by the ObjectId in the response and replaces the
                        // view model's copy when it is found; otherwise the existing object is
                        // kept.
                        RSuggestion suggestion = Core.DBManager.GetInstance().Find<RSuggestion>(samResponse.ObjectId);
                        if (suggestion != null)
                        {
                            viewModel.Suggestion = suggestion;
                        }

                        // The info overlay is taken down before UploadAttachments, which is itself
                        // handed gridOverlay.
                        if (gridOverlay.Children.Contains(infoOverlayView))
                        {
                            gridOverlay.Children.Remove(infoOverlayView);
                            await Task.Delay(100);
                        }

                        // Attachments are uploaded only while the Realm object is still valid,
                        // that is, still managed and not deleted.
                        if (viewModel.Suggestion.IsValid)
                        {
                            await AttachmentManager.Instance.UploadAttachments(viewModel.Suggestion.ObjectId, gridOverlay);
                        }

                        // The handler is chosen by outcome before the alert opens. After a
                        // success, OnSuccessfullyUploadedOk closes the page; after a failure,
                        // OnNotSuccessfullyUploadedOk only unsubscribes.
                        DependencyService.Get<IMessageHelper>().AlertDialogOptionSelected += OnSuccessfullyUploadedOk;
                    }
                    else
                    {
                        DependencyService.Get<IMessageHelper>().AlertDialogOptionSelected += OnNotSuccessfullyUploadedOk;
                    }

                    // The overload without a callback raises AlertDialogOptionSelected, which the handlers above wait for.
                    DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelInfo, samResponse.Message, "Ok", null, false, null);

                    // On failure the overlay is still shown at this point, so this removal covers
                    // that path.
                    if (gridOverlay.Children.Contains(infoOverlayView))
                    {
                        gridOverlay.Children.Remove(infoOverlayView);
                        await Task.Delay(100);
                    }

                    BottomBar.Enable(true);
                });
            }
        }

        private void OnSuccessfullyUploadedOk(object sender, bool positiveDialogActionSelected)
        {
            DependencyService.Get<IMessageHelper>().AlertDialogOptionSelected -= OnSuccessfullyUploadedOk;

            Device.BeginInvokeOnMainThread(async () =>
            {
                // Clears ModulePage.GotRemoteData before popping back.
                ModulePage.GotRemoteData = false;
                await Navigation.PopAsync();
            });
        }

        private void OnNotSuccessfullyUploadedOk(object sender, bool positiveDialogActionSelected)
        {
            // Only detaches itself, so the page stays open for another attempt and the next dialog
            // does not reach this handler.
            DependencyService.Get<IMessageHelper>().AlertDialogOptionSelected -= OnNotSuccessfullyUploadedOk;
        }
        #endregion

        #region eventhandling
        /// <summary>
        /// In one Realm write transaction, removes the attachments found by usId with "kvp_user"
        /// and then the suggestion itself. Any exception is logged by message and not rethrown, so
        /// callers can't tell whether the deletion happened.
        /// </summary>
        public void RemoveObjectsFromDatabase()
        {
            Realm realm;
            try
            {
                realm = DBManager.GetInstance();
                realm.Write(() =>
                {
                    foreach (var attachment in AttachmentManager.Instance.GetAttachmentsFromRelatedId(viewModel.Suggestion.usId, "kvp_user"))
                    {
                        realm.Remove(attachment);
                    }

                    realm.Remove(viewModel.Suggestion);
                });
            }
            catch (Exception exception)
            {
                UI.Helper.Logger.WriteLine(exception.Message);
            }
        }

        private void OnEstimatedCostsTypeTapped(object sender, EventArgs eventArgs)
        {
            listSelectionOverlay.InitializeAndShow(viewModel.LabelEstimatedCostsType, viewModel.EstimatedCostsTypes, OnEstimatedCostsTypeSelected);
        }

        private void OnEstimatedCostsTypeSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // Any other selection, including none, stores a new empty
            // RSuggestionConfigurationEffortType rather than null.
            if (eventArgs.SelectedItem is RSuggestionConfigurationEffortType effortType)
            {
                viewModel.EstimatedCostsType = effortType;
            }
            else
            {
                viewModel.EstimatedCostsType = new RSuggestionConfigurationEffortType();
            }
        }

        private void OnEstimatedSavingTypeTapped(object sender, EventArgs eventArgs)
        {
            listSelectionOverlay.InitializeAndShow(viewModel.LabelEstimatedSavingType, viewModel.EstimatedSavingTypes, OnEstimatedSavingTypeSelected);
        }

        private void OnEstimatedSavingTypeSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // The same rule as for the costs type applies: any other selection stores a new empty
            // saving type.
            if (eventArgs.SelectedItem is RSuggestionConfigurationSavingType savingType)
            {
                viewModel.EstimatedSavingType = savingType;
            }
            else
            {
                viewModel.EstimatedSavingType = new RSuggestionConfigurationSavingType();
            }
        }
        #endregion
    }
}
