/*
 * Runs one survey inside a modal page. It walks the survey's packet tree one packet at a time,
 * renders each packet's questions into stackLayoutQuestions through SurveyViewHelper, and lets the
 * user move forward and back with the bottom bar. OnAppearing picks what to draw first: an error
 * close, the ad hoc pre-questions (place, organisation, date), the welcome or confirmation text,
 * or the first packet. PerformNextClick and PerformBackClick move currentPacketTreeId and
 * currentLft within the root's lft/rgt bounds, save answers per packet through SendUserResponds,
 * and on the last packet open the end page or, in read-only mode, the confirmation page. Boolean
 * flags, some of them static, tell OnAppearing when the page is reappearing after a child page
 * closed, so the survey is not rebuilt.
 */
using static quaveTix.Manager.data.survey.SurveyManagementManager;
using Xamarin.Essentials;
using quaveTix.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Helper;
using quaveTix.Interfaces;
using quaveTix.Manager.Api.Response;
using quaveTix.Manager.data;
using quaveTix.Manager.data.comment;
using quaveTix.Manager.data.survey;
using quaveTix.Models;
using quaveTix.Models.Labels;
using quaveTix.Models.survey;
using quaveTix.UI.Helper;
using quaveTix.UI.Models;
using quaveTix.UI.ViewModel.Survey;
using quaveTix.UI.Views.Comment;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.CustomViews.Lists;
using quaveTix.UI.Views.Survey.Templates;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using EventHandler = System.EventHandler;

namespace quaveTix.UI.Views.Survey
{
    public partial class SurveyExecutionPage : SEContentPage
    {
        /// <summary>
        /// Also the page's BindingContext. It carries the survey root, CurrentSelectionIndex (the
        /// page counter, where 0 is the welcome view when HasWelcomeWebView is set) and the
        /// readonly, anonymous and ad hoc flags that steer every navigation branch.
        /// </summary>
        private readonly SurveyExecutionViewModel viewModel;
        /// <summary>
        /// Builds question, welcome and packet title views into stackLayoutQuestions. It calls back
        /// into this page for the list overlays, the loading overlay and scrolling, through the
        /// delegates passed in the constructor.
        /// </summary>
        private readonly SurveyViewHelper surveyViewHelper;
        /// <summary>
        /// Single-choice and multi-choice answer pickers. Both are hosted in
        /// gridOverlayAnswerSelection and opened by InitSingleSelectionListView and
        /// InitMultiSelectionListView.
        /// </summary>
        private readonly ListSelectionOverlayContentView listSelectionOverlay;
        private readonly ListMultiSelectionOverlayContentView multiListSelectionOverlay;

        /// <summary>
        /// Created only when HandleAdhocPlaceSelection or HandleAdhocOrgSelection actually has to
        /// prompt; otherwise they stay null.
        /// </summary>
        private PlaceSelectionOverlayContentView adhocPlaceSelectionOverlayContentView;
        private OrgSelectionContentView adhocOrgSelectionOverlayContentView;

        /// <summary>
        /// Kept so FinishSurvey can check that the page it pops is this end page before it closes
        /// the survey itself.
        /// </summary>
        private SurveyEndPage surveyEndPage;
        private CommentPage commentPage;
        
        /// <summary>
        /// Public and static. This page only reads and clears them. While either is true,
        /// OnAppearing treats the appearance as a return and does not rebuild the questions, and it
        /// clears one of them per appearance.
        /// </summary>
        public static bool MEASURE_PAGE_ON_STACK = false;
        public static bool ATTACHMENT_PAGE_ON_STACK = false;

        /// <summary>
        /// Anonymous runs skip the intermediate saves on Next, use the cancel dialog without a save
        /// option, and send all answers only in SendEnd.
        /// </summary>
        private bool isSurveyAnonymous;

        /// <summary>
        /// Set by FinishSurvey and AbortEndPage before they pop. Nothing in this class resets it,
        /// so afterwards every OnAppearing takes the return branch.
        /// </summary>
        private bool endPagePopped = false;
        /// <summary>
        /// While true, OnAppearing returns at once. PerformNextClick sets it to false before
        /// pushing the confirmation page, and the page reports changes through
        /// SetConfirmationPageFlag.
        /// </summary>
        private bool confirmationPagePopped = false;
        /// <summary>
        /// One-shot flag. CloseCommentPage sets it, and the next OnAppearing consumes it and resets
        /// it.
        /// </summary>
        private bool commentPagePopped = false;
        /// <summary>
        /// True when at least one packet follows the root. Only then are packet title headers
        /// drawn, and ClearLayoutContent keeps them when it clears.
        /// </summary>
        private bool isSurveyWithMultiplePackets = false;

        /// <summary>
        /// Cursor into the packet tree. The id selects the questions to load, save and comment on.
        /// The lft value is the position handed to GetNextPacketTree and GetPreviousPacketTree.
        /// </summary>
        private int currentPacketTreeId;
        private int currentLft;
        /// <summary>
        /// Static copy of the survey root id. Every UpdateAnswer call in this page receives it.
        /// </summary>
        public static int SUAGID;

        /// <summary>
        /// Bounds of the root packet. The constructor sets them, or HandleAdhocPreQuestions sets
        /// them once the place is known. Next lookups are limited by rootRight and previous lookups
        /// by rootLeft.
        /// </summary>
        private int rootId;
        private int rootLeft;
        private int rootRight;

        /// <summary>
        /// Reference kept so RemoveWelcomeDescription can remove exactly this view later.
        /// </summary>
        private View welcomeView;
        
        /// <summary>
        /// Reload callbacks for the overview pages. They are invoked with true after a save, an end
        /// or a discard.
        /// </summary>
        private readonly Action<bool> setOverviewPageReloadState;
        private readonly Action<bool> setAdhocOverviewPageReloadState;

        public SurveyExecutionPage(SurveyExecutionViewModel viewModel, Action<bool> setOverviewPageReloadState,
            Action<bool> setAdhocOverviewPageReloadState, bool isAnonymous)
        : base(useSafeArea: false)
        {
            InitializeComponent();

            // The system navigation bar is hidden. Navigation happens through the bottom bar and
            // the view model's toolbar commands.
            NavigationPage.SetHasNavigationBar(this, false);

            this.progressBar.ProgressBarColor = Colors.SAM_CDC_HEX;
            this.progressBar.ProgressBarBackgroundColor = "#FFFFFF";
            this.progressBar.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.progressBar.VerticalOptions = LayoutOptions.Start;

            this.viewModel = viewModel;
            // The view model is assigned before the lines below use it, because the constructor
            // reads RSurveyDetailRoot right away. It must therefore be non-null when the page is
            // created.
            this.BindingContext = this.viewModel;

            this.setOverviewPageReloadState = setOverviewPageReloadState;
            this.setAdhocOverviewPageReloadState = setAdhocOverviewPageReloadState;

            isSurveyAnonymous = isAnonymous;

            // Toolbar buttons bound in the view model run these dialog handlers on this page.
            this.viewModel.OnCloseSurveyClicked = HandleCloseClicked;
            this.viewModel.OnCancelSurveyClicked = HandleCancelClicked;
            this.viewModel.OnToolbarTitleClicked = HandleTitleClicked;

            SUAGID = this.viewModel.RSurveyDetailRoot.id;

            // Lets the view model enable or disable the bottom bar's back item, which is item 0.
            this.viewModel.OnBackButtonChange = SetBackButtonVisible;

            // The helper receives the overlay and question containers plus callbacks into this
            // page. Every question view it adds can open the answer pickers, toggle the loader and
            // scroll to the next question.
            this.surveyViewHelper = new SurveyViewHelper(
                InitSingleSelectionListView,
                InitMultiSelectionListView,
                SetLoadingView,
                HandleScrollToNextElement,
                this.gridOverlayAnswerSelection,
                this.stackLayoutQuestions);

            // The picker row templates are created once and handed to the overlays by ref.
            var dataTemplate = new DataTemplate(typeof(SurveyExecutionDropdownTemplate));
            var multiselectionTemplate = new DataTemplate(typeof(SurveyExecutionMultiSelectionTemplate));

            this.listSelectionOverlay = new ListSelectionOverlayContentView(this.gridOverlayAnswerSelection);
            this.listSelectionOverlay.SetItemTemplate(ref dataTemplate);
            
            // Ad hoc surveys with place packet relations learn their root packet only after the
            // place is chosen in HandleAdhocPreQuestions. Until then the bounds stay at their
            // default of zero and the title stays empty.
            if (!this.viewModel.IsAdhocAndHasPlacePacketRelations)
            {
                rootId = this.viewModel.RSurveyDetailRoot.packetTree.id;
                rootLeft = this.viewModel.RSurveyDetailRoot.packetTree.lft;
                rootRight = this.viewModel.RSurveyDetailRoot.packetTree.rgt;
                // The cursor starts at the root packet, so the first packet loaded is the root
                // itself.
                currentPacketTreeId = rootId;
                currentLft = rootLeft;

                SetTitle(currentPacketTreeId);
                // A non-null next packet inside the root's right bound means there is more than
                // one packet. Packet titles are then shown and kept across page changes.
                isSurveyWithMultiplePackets =
                    SurveyManagementManager.Instance.GetNextPacketTree(currentLft, rootRight) != null;
                
                // Page total for the progress display, counted only over packets that have
                // questions. Packets without questions are skipped during navigation.
                this.viewModel.TotalPages =
                    SurveyManagementManager.Instance.GetPacketsWithQuestionsCount(currentLft, rootRight, this.viewModel.RSurveyDetailRoot.packetTree);
            }
            else
            {
                this.Title = string.Empty;
            }

            this.multiListSelectionOverlay = new ListMultiSelectionOverlayContentView(this.gridOverlayAnswerSelection);
            this.multiListSelectionOverlay.SetItemTemplate(ref multiselectionTemplate);
            
            // Built last, because SetupBottomBar reads RSurveyDetailRoot.activateComment.
            SetupBottomBar();
        }

        /// <summary>
        /// The hardware back button goes to the same dialogs as the toolbar: close in read-only
        /// mode, cancel otherwise. Returning true consumes the event, so the modal closes only
        /// through those dialogs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (this.viewModel.IsReadonly)
            {
                HandleCloseClicked();
            }
            else
            {
                HandleCancelClicked();
            }

            return true;
        }

        /// <summary>
        /// Passed to SurveyConfirmationPage, which uses it to tell this page whether its next
        /// appearance comes from the confirmation page.
        /// </summary>
        public void SetConfirmationPageFlag(bool popped)
        {
            this.confirmationPagePopped = popped;
        }

        /// <summary>
        /// Shows the full toolbar title in an alert. The first two arguments take the title text,
        /// and only the one for the running platform is filled; the other stays empty.
        /// </summary>
        private void HandleTitleClicked()
        {
            string titleTextIOS = "";
            string titleTextAndroid = "";

            if (Device.RuntimePlatform == Device.Android)
            {
                titleTextAndroid = this.viewModel.ToolbarTitle;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                titleTextIOS = this.viewModel.ToolbarTitle;
            }

            DependencyService.Get<IMessageHelper>().DisplayAlert(titleTextIOS, titleTextAndroid, "Ok", "");
        }

        /// <summary>
        /// Read-only close. The modal is popped only when the user confirms. The last argument is
        /// true only on Android.
        /// </summary>
        public void HandleCloseClicked()
        {
            DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("survey_readonly_mode_close_dialog_headline"), string.Empty,
                Localize.GetString("Close"), Localize.GetString("No"), async (s, posAction) =>
                {
                    if (posAction)
                    {
                        await this.Navigation.PopModalAsync();
                    }
                }, Device.RuntimePlatform == Device.Android);
        }

        /// <summary>
        /// Two dialogs. The operators group as (welcome &amp;&amp; index 0) || anonymous. On the
        /// welcome view no packet answers exist, and anonymous answers are only sent in SendEnd, so
        /// that dialog offers no save and its negative button simply closes.
        /// </summary>
        private void HandleCancelClicked()
        {
            if (this.viewModel.HasWelcomeWebView && this.viewModel.CurrentSelectionIndex == 0 || isSurveyAnonymous)
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("common_label_warning"),
                    Localize.GetString("survey_abort_dialog_msg"),
                    Localize.GetString("survey_abort_dialog_continue"), Localize.GetString("survey_abort_dialog_end"),
                    async (s, posSelection) =>
                    {
                        if (!posSelection)
                        {
                            await this.Navigation.PopModalAsync();
                        }
                    });
            }
            else
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("common_label_warning"),
                    Localize.GetString("survey_abort_dialog_with_save_option"),
                    Localize.GetString("Save"), Localize.GetString("survey_abort_dialog_dont_save"),
                    async (s, posSelection) =>
                    {
                        // Saving sends the current packet's answers. It is allowed only when the
                        // mandatory inputs of the visible packet are filled; otherwise a toast
                        // appears and the page stays open.
                        if (posSelection) //SAVE
                        {
                            if (this.surveyViewHelper.CheckMandatoryInputElements(this.stackLayoutQuestions))
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    // The loader is shown, and a short delay follows before the
                                    // network call.
                                    this.SetLoadingView(true);
                                    await Task.Delay(300);
                                    
                                    // On success both overview pages are told to reload and the
                                    // survey closes. On failure only the loader is hidden.
                                    // SendUserResponds has already toasted any server message.
                                    if (await this.SendUserResponds())
                                    {
                                        this.setOverviewPageReloadState?.Invoke(true);
                                        this.setAdhocOverviewPageReloadState?.Invoke(true);

                                        this.SetLoadingView(false);
                                        await this.Navigation.PopModalAsync();
                                    }
                                    else
                                    {
                                        this.SetLoadingView(false);
                                    }
                                });
                            }
                            else
                            {
                                DependencyService.Get<IMessageHelper>().DisplayToast(
                                    Localize.GetString("common_label_need_mandatory_fields"), true);
                            }
                        }
                        else
                        {
                            // Discarding closes without sending anything, and only the ad hoc
                            // overview is marked for reload.
                            this.setAdhocOverviewPageReloadState?.Invoke(true);
                            await this.Navigation.PopModalAsync();
                        }
                    }, true);
            }
        }

        /// <summary>
        /// Runs on every appearance, including returns from modals pushed by this page. The flags
        /// are checked in order: a confirmation page return, then a comment page return, then the
        /// end, measure or attachment cases. The full initial load runs only when none of them
        /// applies.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Unlike the comment flag, this flag is not reset here; SetConfirmationPageFlag
            // controls it.
            if (this.confirmationPagePopped)
            {
                return;
            }

            if (this.commentPagePopped)
            {
                this.commentPagePopped = false;
                return;
            }

            // Initial load path. It also runs again on later appearances as long as no flag is
            // set.
            if (!this.endPagePopped && !MEASURE_PAGE_ON_STACK && !ATTACHMENT_PAGE_ON_STACK)
            {
                // The first screen has nothing before it, so the back item starts disabled.
                SetBackButtonVisible(false);
                bool ok = true;
                
                // With an invalid or missing root, an alert is shown and the modal is popped after
                // OK if one is on the stack. ok stays false, so nothing is drawn.
                if (!DetailsRootObjectValid())
                {
                    ok = false;
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("survey_execution_init_load_survey_root_object_failed"), "",
                            "Ok", string.Empty, async (s, e) =>
                            {
                                if (this.Navigation.ModalStack != null && this.Navigation.ModalStack.Count > 0)
                                {
                                    await MainThread.InvokeOnMainThreadAsync(async () => { await this.Navigation.PopModalAsync(); });
                                }
                            });
                    });
                }
                else if (this.viewModel.IsAdhocExecutionAndHasPreQuestions)
                {
                    this.SetLoadingView(true);
                    this.SetLoadingStatusText(Localize.GetString("survey_adhoc_loading_text_pre_question"));
                    
                    ok = await this.HandleAdhocPreQuestions();

                    this.SetLoadingView(false);
                    this.SetLoadingStatusText(string.Empty);
                    
                    Helper.Logger.WriteLine("Finished pre questions. next is welcome description");
                }

                // ok is false when the survey root is invalid or the adhoc pre questions failed.
                // In that case nothing is drawn, because the page is being closed.
                if (this.viewModel.HasWelcomeWebView && ok)
                {
                    // In read-only mode the confirmation description replaces the welcome text.
                    // Both land on page index 0.
                    if (!this.viewModel.IsReadonly)
                    {
                        AddWelcomeDescription(this.viewModel.RSurveyDetailRoot.desc);
                    }
                    else
                    {
                        AddConfirmationDescription();
                    }
                }
                else if(ok)
                {
                    SetLoadingView(true);
                    SetLoadingStatusText(Localize.GetString("survey_info_text_loading_questions"));

                    await Task.Delay(100);

                    // Without a welcome view the first packet still advances the counter. For
                    // example, if the index starts at 0, the first packet becomes 1, the same
                    // number it would get after a welcome page.
                    this.viewModel.CurrentSelectionIndex++;
                    // next is true, so an empty root packet makes InitQuestionViews move forward
                    // to the next packet with questions.
                    await InitQuestionViews(currentPacketTreeId, true);

                    SetLoadingView(false);
                }
            }
            else
            {
                // Return from a child page: the current questions stay as they are. Only the
                // loader and back button state are refreshed.
                SetLoadingView(false);

                if (this.viewModel.CurrentSelectionIndex == 0)
                {
                    SetBackButtonVisible(false);
                }

                // Only one flag is cleared per appearance. If both are set, the attachment flag
                // stays until the next appearance.
                if (MEASURE_PAGE_ON_STACK)
                {
                    MEASURE_PAGE_ON_STACK = false;
                }
                else if(ATTACHMENT_PAGE_ON_STACK)
                {
                    ATTACHMENT_PAGE_ON_STACK = false;
                }
            }
        }
        
        /// <summary>
        /// Draws the questions of packet sptId. If the packet has none, it moves on in the
        /// direction given by next, calling PerformNextClick or PerformBackClick with userClicked
        /// false. Such skips change neither the page counter nor trigger an intermediate save.
        /// Example: packets A, B (empty), C; Next on A lands on B, finds nothing and continues to
        /// C, and the counter rises once.
        /// </summary>
        private async Task InitQuestionViews(int sptId, bool next)
        {
            var surveyQuestionPacketRelation = SurveyManagementManager.Instance.GetQuestionPacketRelations(sptId);

            if (surveyQuestionPacketRelation != null && surveyQuestionPacketRelation.Any())
            {
                if (isSurveyWithMultiplePackets)
                {
                    // The title chain is rebuilt from the root down to this packet, so it always
                    // matches the current position.
                    this.surveyViewHelper.RemoveAllPacketTitles();
                    var packetNames = SurveyManagementManager.Instance.GetAllParentPacketNames(sptId, rootId);
                    this.surveyViewHelper.AddPacketTitleAndParents(packetNames);
                }

                // Question views are awaited one at a time, so they appear in relation order.
                foreach (var curRel in surveyQuestionPacketRelation)
                {
                    await this.surveyViewHelper.AddQuestionView(this.stackLayoutQuestions, curRel.question, this.viewModel.IsReadonly);
                }
            }
            else
            {
                if (next)
                {
                    await PerformNextClick(false);
                }
                else
                {
                    await PerformBackClick(false);
                }
            }
        }

        /// <summary>
        /// The toolbar title is the packet name looked up by id.
        /// </summary>
        private void SetTitle(int sptId)
        {
            this.viewModel.ToolbarTitle = SurveyManagementManager.Instance.GetSurveyPacketName(sptId);
        }

        /// <summary>
        /// The end page gets SendEnd as its send action, plus the texts and flags it displays.
        /// </summary>
        private async Task InitEndView()
        {
            this.Title = string.Empty;
            this.surveyEndPage = new SurveyEndPage(this.SendEnd, this.viewModel.RSurveyDetailRoot.name,
                this.viewModel.RSurveyDetailRoot.endText, isSurveyAnonymous, this.viewModel.IsThreeSixtyWithConfirmation);

            await this.Navigation.PushModalAsync(this.surveyEndPage);
        }

        /// <summary>
        /// Finishes the survey for the end page. Anonymous runs first send all answers. If that
        /// fails, the user can retry, which calls SendEnd again, or exit, which calls FinishSurvey
        /// without the end request. Then the end request goes out. On failure only a retry is
        /// offered. On success the end page loader is hidden and FinishSurvey runs.
        /// </summary>
        private async Task SendEnd(bool printPdf)
        {
            bool sendEndRequest = true;
            if (isSurveyAnonymous)
            {
                if (!await SendUserResponds())
                {
                    // The method returns after showing the dialog, and the dialog callback decides
                    // how to continue.
                    sendEndRequest = false;
                    DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("Error"), Localize.GetString("survey_could_not_send_results"),
                        Localize.GetString("common_label_try_again"), Localize.GetString("Exit"), async (s, tryAgain) =>
                        {
                            if (tryAgain)
                            {
                                await this.SendEnd(printPdf);
                            }
                            else
                            {
                                this.surveyEndPage.SetLoadingView(false);
                                await this.FinishSurvey(printPdf);
                            }
                        });
                }
            }

            if (sendEndRequest)
            {
                var sendEndResponse = await SurveyManagementManager.Instance.SendSurveyEnd(this.viewModel.RSurveyDetailRoot.id);
                if (!sendEndResponse.Success)
                {
                    DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("Error"), Localize.GetString("common_label_check_your_connection"),
                        Localize.GetString("common_label_try_again"), null, async (s, tryAgain) =>
                        {
                            if (tryAgain)
                            {
                                await this.SendEnd(printPdf);
                            }
                        });
                }
                else
                {
                    this.surveyEndPage.SetLoadingView(false);
                    await FinishSurvey(printPdf);
                }
            }
        }

        /// <summary>
        /// Closes the survey after the end page. It clears the local entries of an executed ad hoc
        /// run, marks the overviews for reload, pops the end page and then pops this page, opening
        /// the PDF first if asked.
        /// </summary>
        private async Task FinishSurvey(bool printPdf)
        {
            var surveyID = this.viewModel.RSurveyDetailRoot.id;

            if (this.viewModel.RSurveyDetailRoot.type == RSurveyAdhocRoot.TYPE_ADHOC_EXECUTED)
            {
                // A failure while clearing ad hoc data only shows a toast, and the survey still
                // finishes.
                try
                {
                    var adhocCreated = SurveyAdhocManager.Instance.GetSurveyAdhocCreatedByParentId(viewModel.AdhocParentId);
                    if (adhocCreated != null)
                    {
                        SurveyManagementManager.Instance.ClearAdhocDatabaseEntries(adhocCreated.ObjectId);
                    }
                }
                catch (Exception e)
                {
                    DependencyService.Get<IMessageHelper>().DisplayToast(e.Message, true);
                }
            }

            this.setAdhocOverviewPageReloadState?.Invoke(true);
            this.setOverviewPageReloadState?.Invoke(true);
            ModulePage.GotRemoteData = false;
            // Set before popping, so the appearance of this page after the end page closes does
            // not rebuild the survey.
            this.endPagePopped = true;

            // PopModalAsync returns the popped page. The survey page is closed only when that page
            // is the end page.
            if (await this.Navigation.PopModalAsync() == this.surveyEndPage)
            {
                if (printPdf)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // On iOS the PDF opens in an attachment page pushed over this page. When
                        // that page reports it was popped, one more modal is popped if the stack
                        // is not empty, which closes the survey.
                        var attachmentPage = new AttachmentDisplayPage(surveyID, true);
                        await this.Navigation.PushModalAsync(attachmentPage);
                        attachmentPage.PagePopListener = async () =>
                        {
                            if (this.Navigation.ModalStack != null && this.Navigation.ModalStack.Count > 0)
                            {
                                await MainThread.InvokeOnMainThreadAsync(async () => { await this.Navigation.PopModalAsync(); });
                            }
                        };
                    }

                    else if(Device.RuntimePlatform == Device.Android)
                    {
                        // On Android the PDF is downloaded. On success the survey is popped, and
                        // after a short pause response.Message is handed to the intent helper
                        // together with the PDF mime type.
                        SamResponse response = await SurveyManagementManager.Instance.DownloadPdf(surveyID);
                        if (response.Success)
                        {
                            await this.Navigation.PopModalAsync();
                            await Task.Delay(200);

                            DependencyService.Get<IHandleFileIntent>().OpenExternalAppByMimeType(MimeTypeHelper.GetMimeType(".pdf"), response.Message);
                        }
                        else
                        {
                            // On a failed download the message is shown, and the survey is closed
                            // after OK.
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("Error"), response.Message,
                                    "Ok", null, async (s, e) =>
                                    {
                                        if (this.Navigation.ModalStack != null && this.Navigation.ModalStack.Count > 0)
                                        {
                                            await MainThread.InvokeOnMainThreadAsync(async () => { await this.Navigation.PopModalAsync(); });
                                        }
                                    });
                            });
                        }
                    }
                }
                else
                {
                    await this.Navigation.PopModalAsync();
                }
            }
        }

        /// <summary>
        /// Uploads attachments of the current packet, then sends the packet's results, and returns
        /// whether both succeeded. The method completes only after the callback has run and set the
        /// TaskCompletionSource.
        /// </summary>
        private async Task<bool> SendUserResponds()
        {
            this.SetLoadingStatusText(Localize.GetString("survey_info_text_saving_answers"));
            // HandleSurveyAttachments reports its result through a callback, so the
            // TaskCompletionSource turns that into an awaitable bool. If the callback gets false,
            // the result is false.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            // currentPacketTreeId selects which packet's results are sent. Callers that move on
            // must call this before changing the cursor.
            await SurveyManagementManager.Instance.HandleSurveyAttachments(viewModel.RSurveyDetailRoot.id, currentPacketTreeId, gridOverlayAttachmentUpload, this.surveyViewHelper,
                async handledSuccessfully =>
                {
                    if (handledSuccessfully)
                    {
                        var response = await SurveyManagementManager.Instance.SendSurveyResultByPacketTreeId(this.viewModel.RSurveyDetailRoot.id,
                            currentPacketTreeId, this.cvLoadingOverlay);
                        
                        // A null response counts as failure without a toast. A non-success
                        // response toasts the server message.
                        if (response != null)
                        {
                            if (!response.Success)
                            {
                                DependencyService.Get<IMessageHelper>().DisplayToast(response.Message, true);
                            }

                            tcs.SetResult(response.Success);
                        }
                        else
                        {
                            tcs.SetResult(false);
                        }

                        // The status text is cleared only on this path. On the attachment-failure
                        // path it stays until the next SetLoadingStatusText call.
                        this.SetLoadingStatusText(string.Empty);
                    }
                    else
                    {
                        tcs.SetResult(false);
                    }
                });
            
            
            await tcs.Task;
            return tcs.Task.Result;
        }

        /// <summary>
        /// Runs on the main thread. If no status text is set, the generic loading message is filled
        /// in. So after SetLoadingStatusText(string.Empty), the next time the loader appears it
        /// shows the default text.
        /// </summary>
        private void SetLoadingView(bool enabled)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (string.IsNullOrEmpty(this.cvLoadingOverlay.ViewModel.InfoText))
                {
                    this.cvLoadingOverlay.ViewModel.InfoText = Localize.GetString("common_message_loading_data");
                }

                this.cvLoadingOverlay.IsVisible = enabled;
            });
        }

        /// <summary>
        /// Posted to the main thread like SetLoadingView. Because both calls are queued, their
        /// order is kept.
        /// </summary>
        private void SetLoadingStatusText(string statusText)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                this.cvLoadingOverlay.ViewModel.InfoText = statusText;
            });
        }

        private async Task AbortEndPage()
        {
            endPagePopped = true;
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Sets the page title to the survey name and adds the welcome view at the end of the
        /// question stack.
        /// </summary>
        private void AddWelcomeDescription(string description)
        {
            this.Title = this.viewModel.RSurveyDetailRoot.name;

            this.welcomeView = this.surveyViewHelper.GetWelcomeView(description);
            this.stackLayoutQuestions.Children.Add(welcomeView);
        }

        /// <summary>
        /// The Contains check makes repeated calls harmless.
        /// </summary>
        private void RemoveWelcomeDescription()
        {
            if (this.stackLayoutQuestions.Children.Contains(welcomeView))
            {
                this.stackLayoutQuestions.Children.Remove(welcomeView);
            }
        }

        /// <summary>
        /// Null-checked first, so the IsValid check never reads a null root.
        /// </summary>
        private bool DetailsRootObjectValid()
        {
            return this.viewModel.RSurveyDetailRoot != null && this.viewModel.RSurveyDetailRoot.IsValid;
        }

        /// <summary>
        /// Item order matters: back must be item 0, because SetBackButtonVisible enables and
        /// disables by index. The comment item is added only when the survey allows comments, and
        /// next is always last.
        /// </summary>
        private void SetupBottomBar()
        {
            BottomBar.AddAsyncItem(@"round_navigate_before_24", BackClicked);

            if (this.viewModel.RSurveyDetailRoot.activateComment)
            {
                BottomBar.AddAsyncItem(@"baseline_speaker_notes_white_24", this.AddCommentView);
            }

            BottomBar.AddAsyncItem(@"round_navigate_next_24", this.NextClicked);
        }

        /// <summary>
        /// Empties the question area. With several packets and no forced clear, every child whose
        /// ClassId is not "packet_title_frame" is removed, walking backwards so removals don't
        /// shift the indices still to visit. Otherwise, for example on returning to the welcome
        /// view, the packet titles are reset and all children are removed.
        /// </summary>
        private void ClearLayoutContent(bool clearPacketTitleFrame = false)
        {
            if (this.isSurveyWithMultiplePackets && !clearPacketTitleFrame)
            {
                try
                {
                    for (int i = this.stackLayoutQuestions.Children.Count - 1; i >=  0; i--)
                    {
                        if (!this.stackLayoutQuestions.Children.ElementAt(i).ClassId.Equals("packet_title_frame"))
                        {
                            var frameView = this.stackLayoutQuestions.Children.ElementAt(i);
                            // Clear containing stacklayout 
                            if (frameView is ContentView contentView && contentView.Content is Frame frameContent)
                            {
                                if (frameContent.Content is StackLayout stackLayout && stackLayout.Children.Any())
                                {
                                    for (int j = stackLayout.Children.Count - 1; j >= 0; j--)
                                    {
                                        stackLayout.Children.RemoveAt(j);
                                    }
                                    frameContent.Content = null;
                                    frameContent.IsVisible = false;
                                }
                            }
                            this.stackLayoutQuestions.Children.Remove(frameView);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                if (this.isSurveyWithMultiplePackets)
                {
                    // The title view is reset before Clear, because Clear also removes the title
                    // frame.
                    this.surveyViewHelper.ResetPacketTitleContentView();
                }
                    
                this.stackLayoutQuestions.Children.Clear();
            }
        }

        /// <summary>
        /// Index 0 is the back item added first in SetupBottomBar. The change is posted to the main
        /// thread because callers can run off it.
        /// </summary>
        private void SetBackButtonVisible(bool visible)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (visible)
                {
                    BottomBar.EnableItem(0);
                }
                else
                {
                    BottomBar.DisableItem(0);
                }
            });
        }

        /// <summary>
        /// Bottom bar handlers pass userClicked true. Only real taps scroll to the top, change the
        /// page counter and allow an intermediate save.
        /// </summary>
        private async Task NextClicked()
        {
            await PerformNextClick(true);
        }

        private async Task BackClicked()
        {
            await PerformBackClick(true);
        }

        /// <summary>
        /// Order of checks: leaving the welcome view, mandatory fields, then the next packet. With
        /// a next packet it may save, moves the cursor and redraws. On the last packet it saves and
        /// opens the end page, or opens the confirmation page in read-only mode.
        /// </summary>
        private async Task PerformNextClick(bool userClicked)
        {
            this.SetLoadingView(true);
            await Task.Delay(100);

            // On the welcome view, Next only swaps in the current packet's questions and does not
            // move the cursor. The early returns already hide the loader themselves.
            if (await this.CheckCurrentPageWelcomePage())
            {
                return;
            }

            if (!this.CheckMandatoryFieldsValid())
            {
                return;
            }

            var nextPacketTree = SurveyManagementManager.Instance.GetNextPacketTree(currentLft, rootRight);

            if (nextPacketTree != null)
            {
                // The intermediate save runs only online, on a real tap, when editable and not
                // anonymous. It still targets the packet being left, because the cursor has not
                // moved yet. A failure only shows an info alert, and navigation continues.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet && userClicked && !this.viewModel.IsReadonly && !isSurveyAnonymous)
                {
                    if (!await this.SendUserResponds())
                    {
                        DependencyService.Get<IMessageHelper>().DisplayAlert("Info", "zwischenspeichern nicht erfolgreich", "ok", string.Empty, false, null);
                    }
                }

                this.currentPacketTreeId = nextPacketTree.id;
                this.currentLft = nextPacketTree.lft;

                if (userClicked)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await Task.Delay(100);
                    }
                    await this.scrollView.ScrollToAsync(0, 0, false);
                    // The counter rises only for real taps, so empty packets skipped on the way do
                    // not count as pages.
                    this.viewModel.CurrentSelectionIndex++;
                }

                // No argument is passed, so with several packets the title chain survives, and
                // InitQuestionViews then rebuilds it.
                this.ClearLayoutContent();
                await this.InitQuestionViews(this.currentPacketTreeId, true);
            }
            else
            {
                if (!this.viewModel.IsReadonly)
                {
                    // Anonymous answers go out in SendEnd. Named users must save successfully
                    // before the end page opens; on failure they stay on the last packet.
                    if (isSurveyAnonymous)
                    {
                        await InitEndView();
                    }
                    else if (await this.SendUserResponds())
                    {
                        await InitEndView();
                    }
                }
                else
                {
                    // The confirmation page is pushed on the navigation stack, not as a modal.
                    // HandleConfirmationDone later pops it and closes this modal.
                    this.confirmationPagePopped = false;
                    await this.Navigation.PushAsync(new SurveyConfirmationPage(this.SetConfirmationPageFlag, this.HandleConfirmationDone, this.viewModel.RSurveyDetailRoot.id));
                }
            }

            this.SetLoadingView(false);
        }

        /// <summary>
        /// Goes back one packet without mandatory checks or saving. Reaching index 0 with a welcome
        /// view redraws the welcome or confirmation text and keeps the cursor, so the following
        /// Next reloads that packet.
        /// </summary>
        private async Task PerformBackClick(bool userClicked)
        {
            this.SetLoadingView(true);
            await Task.Delay(100);
    
            if (userClicked)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await Task.Delay(100);
                }
                await this.scrollView.ScrollToAsync(0, 0, false);
                this.viewModel.CurrentSelectionIndex--;
            }
          
            if (this.viewModel.CurrentSelectionIndex == 0 && this.viewModel.HasWelcomeWebView)
            {
                // true forces a full clear, including packet titles, because the welcome view
                // stands alone.
                this.ClearLayoutContent(true);
                if (this.viewModel.IsReadonly)
                {
                    AddConfirmationDescription();
                }
                else
                {
                    AddWelcomeDescription(this.viewModel.RSurveyDetailRoot.desc);
                }
            }

            // With a welcome view only indices above 0 load a previous packet; without one any
            // index from 0 up does. Example: no welcome view, first packet at 1, Back sets 0 and
            // the lookup runs. If no packet exists before rootLeft, the layout stays as it is.
            if ((this.viewModel.CurrentSelectionIndex > 0 && this.viewModel.HasWelcomeWebView ||
                (this.viewModel.CurrentSelectionIndex > -1) && !this.viewModel.HasWelcomeWebView))
            {
                if (this.isSurveyWithMultiplePackets)
                {
                    // The deepest title is dropped before the lookup. InitQuestionViews rebuilds
                    // the chain for the packet that is loaded.
                    this.surveyViewHelper.RemoveLastPacketTitle();
                }

                var nextPacketTree = SurveyManagementManager.Instance.GetPreviousPacketTree(this.currentLft, rootLeft);

                if (nextPacketTree != null)
                {
                    currentPacketTreeId = nextPacketTree.id;
                    currentLft = nextPacketTree.lft;

                    ClearLayoutContent();
                    // next is false, so an empty previous packet keeps stepping backwards.
                    await InitQuestionViews(currentPacketTreeId, false);
                }
            }

            this.SetLoadingView(false);
        }

        /// <summary>
        /// Returns true when Next was pressed on the welcome view. The welcome view is replaced by
        /// the current packet's questions, which counts as the whole Next action.
        /// </summary>
        private async Task<bool> CheckCurrentPageWelcomePage()
        {
            if (this.viewModel.HasWelcomeWebView && this.viewModel.CurrentSelectionIndex == 0)
            {
                this.RemoveWelcomeDescription();
                this.viewModel.CurrentSelectionIndex++;
                this.ClearLayoutContent();
                await InitQuestionViews(this.currentPacketTreeId, true);
                this.SetLoadingView(false);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false when a mandatory input in the visible packet is empty. It also shows the
        /// toast and hides the loader, so callers can just return.
        /// </summary>
        private bool CheckMandatoryFieldsValid()
        {
            if (!this.surveyViewHelper.CheckMandatoryInputElements(this.stackLayoutQuestions))
            {
                DependencyService.Get<IMessageHelper>().DisplayToast(Localize.GetString("common_label_need_mandatory_fields"), true);
                this.SetLoadingView(false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opened by SurveyViewHelper when a single-choice question is tapped. On a choice, every
        /// offered answer is first stored as unselected, then the chosen one is stored as selected
        /// and its answer view is built. Example: answers a, b, c with b picked gives a, b, c false
        /// and then b true.
        /// </summary>
        private void InitSingleSelectionListView(object sender, IEnumerable<RSurveyAnswer> answers)
        {
            List<RSurveyAnswer> availableAnswers = answers.ToList();
            
            this.listSelectionOverlay.InitializeAndShow(Localize.GetString("survey_execution_answer_label_select_answer"), availableAnswers,
                async (s, eventArgs) =>
                {
                    foreach (var availableAnswer in availableAnswers)
                    {
                        SurveyManagementManager.Instance.UpdateAnswer(availableAnswer, string.Empty, false, SUAGID);
                    }
                    
                    RSurveyAnswer currentModelItem = eventArgs?.SelectedItem as RSurveyAnswer;

                    if (currentModelItem != null)
                    {
                        var currentModelAnswerList = new List<RSurveyAnswer> {currentModelItem};
                        SurveyManagementManager.Instance.UpdateAnswer(currentModelItem, string.Empty, true, SUAGID);
                        await this.surveyViewHelper.CreateAnswerViews(currentModelAnswerList, true);
                    }
                    else
                    {
                        // No selection clears the question's answer elements. The question id is
                        // taken from the first answer; with an empty list FirstOrDefault yields 0.
                        var questionSqId = availableAnswers.Select(x => x.sqId).FirstOrDefault();
                        this.surveyViewHelper.ClearMultiSelectionAnswerElements(questionSqId.ToString());
                    }
                }, true);
        }

        /// <summary>
        /// Same flow as the single picker for multi-choice questions. Each answer is wrapped with
        /// its stored IsSelected, so earlier choices show as checked.
        /// </summary>
        private void InitMultiSelectionListView(object sender, IEnumerable<RSurveyAnswer> answers)
        {
            var multiListSource = new List<SurveyAnswerTypeItem>();
            var availableAnswers = answers.ToList();
            foreach(var answer in availableAnswers)
            {
                var SurveyAnswerTypeItem = new SurveyAnswerTypeItem
                {
                    SurveyAnswer = answer,
                    IsSelected = answer.IsSelected
                };

                multiListSource.Add(SurveyAnswerTypeItem);
            }

            this.multiListSelectionOverlay.Show(Localize.GetString("survey_execution_answer_label_select_answer"), multiListSource,
                async (s, eventArgs) =>
                {
                    foreach (var availableAnswer in availableAnswers)
                    {
                        SurveyManagementManager.Instance.UpdateAnswer(availableAnswer, string.Empty, false, SUAGID);
                    }
                    
                    // The reset above runs even when the result is empty, so an empty confirmation
                    // stores every answer as unselected.
                    IEnumerable<object> multiModelObject = eventArgs?.SelectedItem as IEnumerable<object>;

                    if (multiModelObject != null && multiModelObject.Any())
                    {
                        var currentModelList = eventArgs.SelectedItem;
                        List<RSurveyAnswer> currentModelAnswerList = new List<RSurveyAnswer>();
            
                        // SelectedItem is walked as a non-generic sequence. Entries that are not
                        // SurveyAnswerTypeItem are skipped.
                        foreach (var currentModelItem in (System.Collections.IEnumerable) currentModelList)
                        {
                            var realmSurveyAnswer = (currentModelItem as SurveyAnswerTypeItem)?.SurveyAnswer;
            
                            if (realmSurveyAnswer != null)
                            {
                                currentModelAnswerList.Add(realmSurveyAnswer);
                                SurveyManagementManager.Instance.UpdateAnswer(realmSurveyAnswer, string.Empty, true, SUAGID);
                            }
                        }

                        await this.surveyViewHelper.CreateAnswerViews(currentModelAnswerList, true);
                    }
                    else
                    {
                        var questionSqId = availableAnswers.Select(x => x.sqId).FirstOrDefault();
                        this.surveyViewHelper.ClearMultiSelectionAnswerElements(questionSqId.ToString());
                    }
                });
        }

        /// <summary>
        /// Called by SurveyViewHelper after an answer. It scrolls to the stack child right after
        /// the given question view, and only when that child exists. Android centres it; iOS aligns
        /// it to the top after a short delay.
        /// </summary>
        private async Task HandleScrollToNextElement(View element)
        {
            if (element is ContentView cv)
            {
                int currentIndex = this.stackLayoutQuestions.Children.IndexOf(cv);
                int? childCount = this.stackLayoutQuestions?.Children?.Count;
                
                // Check if next element is in index range
                if (childCount > currentIndex + 1 && this.stackLayoutQuestions?.Children?[currentIndex + 1] != null)
                {
                    View nextElement = this.stackLayoutQuestions?.Children?.ElementAt(currentIndex + 1);

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await Task.Delay(100);
                    }

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await this.scrollView.ScrollToAsync(nextElement, ScrollToPosition.Center, true);
                    }
                    else if (Device.RuntimePlatform == Device.iOS)
                    {
                        await this.scrollView.ScrollToAsync(nextElement, ScrollToPosition.Start, true);
                    }
                }
            }
        }

        /// <summary>
        /// Passed to the confirmation page. It marks the overview for reload, pops the navigation
        /// page, and closes this modal only when the popped page was the confirmation page.
        /// </summary>
        private async Task HandleConfirmationDone(Page confirmationPage)
        {
            this.setOverviewPageReloadState?.Invoke(true);

            ModulePage.GotRemoteData = false;
            
            if (await this.Navigation.PopAsync() == confirmationPage)
            {
                await Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// Prefers the description of the stored RSurveyAssignment with the same id, if it is not
        /// blank. Otherwise it falls back to the root's description.
        /// </summary>
        private void AddConfirmationDescription()
        {
            var detailData = DBManager.GetInstance().All<RSurveyAssignment>()
                .FirstOrDefault(arg => arg.id == this.viewModel.RSurveyDetailRoot.id);

            if (detailData != null && !string.IsNullOrWhiteSpace(detailData.desc))
            {
                AddWelcomeDescription(detailData.desc);
            }
            else
            {
                AddWelcomeDescription(this.viewModel.RSurveyDetailRoot.desc);
            }
        }

        /// <summary>
        /// Collects the ad hoc pre-answers, in this order: place, organisation, date. It sends
        /// them, marks them done, and for place-related surveys points the root bounds and cursor
        /// at the packet tree tied to the place. Any exception shows an alert whose close removes
        /// the place relation and closes the survey. The method itself returns false right away,
        /// without waiting for that dialog.
        /// </summary>
        private async Task<bool> HandleAdhocPreQuestions()
        {
            try
            {
                // A parent id of 0 means no ad hoc parent, and the run stops in the catch below.
                if (this.viewModel.AdhocParentId == 0)
                {
                    throw new Exception("Adhoc parent id not set!");
                }

                var dbAdhocRoot = DBManager.GetInstance().All<RSurveyAdhocRoot>()
                    .FirstOrDefault(x => x.id == this.viewModel.AdhocParentId);

                if (dbAdhocRoot == null)
                {
                    throw new Exception("Could not find root Adhoc survey");
                }

                // placeId keeps -1 unless a stored place value or a place selection replaces it.
                int placeId = -1;
                string selectedDate;

                // Check if there already is data for place and don't show ui if usePlacePacketRelation is true
                bool showPlaceSelection = true;
                if (dbAdhocRoot.usePlacePacketRelation && this.viewModel.RSurveyDetailRoot.preQuestions.Any())
                {
                    placeId = SurveyAdhocManager.Instance.GetAdhocPreQuestionPlaceIdValue(this.viewModel.RSurveyDetailRoot.preQuestions);
                    if (placeId != 0)
                    {
                        showPlaceSelection = false;
                    }
                }

                // check if pre questions already set
                if (showPlaceSelection && !SurveyAdhocManager.Instance.GetAdhocPreQuestionStatus(dbAdhocRoot.id))
                {
                    // Each prompt is awaited before the next one opens. A faulted selection task
                    // rethrows here and ends in the catch.
                    placeId = await this.HandleAdhocPlaceSelection(dbAdhocRoot);
                    
                    int orgId = await this.HandleAdhocOrgSelection(dbAdhocRoot);

                    selectedDate = await this.HandleAdhocDateSelection(dbAdhocRoot);

                    SetLoadingStatusText(LabelManager.Instance.GetLabel<RSurveyLabels>("surPreQuestionText"));
                    var response = await SurveyAdhocManager.Instance.UpdateAdhocPreAnswer(
                        this.viewModel.RSurveyDetailRoot.preQuestions, this.viewModel.RSurveyDetailRoot.id, placeId, orgId, selectedDate);

                    if(!response.Success)
                    {
                        throw new Exception(response.Message);
                    }

                    // Once stored, later runs of this survey skip the prompts.
                    SurveyAdhocManager.Instance.SetAdhocPreQuestionStatus(dbAdhocRoot.id, true);
                }

                if(dbAdhocRoot.usePlacePacketRelation)
                {
                    // The place decides which packet tree is the root. These assignments mirror
                    // the constructor's setup for surveys without place packet relations.
                    var adhocPlaceRelationId = SurveyAdhocManager.Instance.GetAdhocPlacePacketRelationId(this.viewModel.AdhocParentId, placeId);
                    var packetTree = SurveyManagementManager.Instance.GetPacketTree(adhocPlaceRelationId);

                    rootId = packetTree.id;
                    rootLeft = packetTree.lft;
                    rootRight = packetTree.rgt;
                    currentPacketTreeId = rootId;
                    currentLft = rootLeft;

                    this.SetTitle(currentPacketTreeId);
                    this.isSurveyWithMultiplePackets =
                        SurveyManagementManager.Instance.GetNextPacketTree(currentLft, rootRight) != null;

                    this.viewModel.TotalPages =
                        SurveyManagementManager.Instance.GetPacketsWithQuestionsCount(currentLft, rootRight, this.viewModel.RSurveyDetailRoot.packetTree);
                }
            }
            catch(Exception e)
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("Error"), e.Message,
                       Localize.GetString("Close"), null, async (o, p) =>
                       {
                           SurveyAdhocManager.Instance.DeletePlaceRelation(this.viewModel.RSurveyDetailRoot.preQuestions);
                           this.setAdhocOverviewPageReloadState?.Invoke(true);
                           await this.Navigation.PopModalAsync();
                           this.SetLoadingView(false);
                           this.SetLoadingStatusText(string.Empty);
                       });
                // false stops OnAppearing from drawing anything while the error dialog closes the
                // page.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a task that completes with the chosen place id, or with 0 at once when no place
        /// prompt is configured. The overlay has no close button, so the task waits for a pick.
        /// </summary>
        private Task<int> HandleAdhocPlaceSelection(RSurveyAdhocRoot adhocRoot)
        {
            var tcsPlaceSelection = new TaskCompletionSource<int>();

            try
            {
                if (adhocRoot.promtPlace)
                {
                    var adhocPreselectedPlaces = SurveyAdhocManager.Instance.InitPlaceSelection(adhocRoot, this.viewModel.AdhocParentId);
                    
                    this.adhocPlaceSelectionOverlayContentView = new PlaceSelectionOverlayContentView(
                        Core.PlaceManager.PlaceModule.none, adhocPreselectedPlaces, true, this.gridOverlayAnswerSelection);
                    this.adhocPlaceSelectionOverlayContentView.EnableCloseButton(false);

                    this.adhocPlaceSelectionOverlayContentView.Show(new EventHandler<SelectedItemChangedEventArgs>((sender, args) =>
                    {
                        // On a pick the overlay is removed on the main thread, and the grid stops
                        // taking input so the questions underneath can be touched again.
                        Device.BeginInvokeOnMainThread(() =>
                            {
                                //hide white overlay
                                if (this.gridOverlayAnswerSelection.Children.Contains(this.adhocPlaceSelectionOverlayContentView))
                                {
                                    this.gridOverlayAnswerSelection.InputTransparent = true;
                                    this.gridOverlayAnswerSelection.Children.Remove(this.adhocPlaceSelectionOverlayContentView);
                                }
                            });

                        int parsedInt;
                        RPlace place;
                        object item = args.SelectedItem;

                        if (item != null)
                        {
                            // An item that is not an RPlace is ignored, and the task keeps
                            // waiting.
                            place = item as RPlace;
                            if (place == null)
                            {
                                return;
                            }
                        }
                        else
                        {
                            throw new Exception("Selected item was not a place (null)");
                        }

                        // pId is a string. For example, "42" completes the task with 42.
                        if (int.TryParse(place.pId, out parsedInt))
                        {
                            tcsPlaceSelection.SetResult(parsedInt);
                        }
                        else
                        {
                            throw new Exception("Could not parse place id");
                        }
                    }), false);

                }
                else
                {
                    tcsPlaceSelection.SetResult(0);
                }
            }
            catch(Exception e)
            {
                // Exceptions raised while building or showing the overlay fault the returned task,
                // which HandleAdhocPreQuestions rethrows.
                tcsPlaceSelection.SetException(e);
            }

            return tcsPlaceSelection.Task;
        }

        /// <summary>
        /// Works like the place prompt but for organisations, returning 0 when no prompt is
        /// configured. The grid is made to take input before the overlay opens. On iOS the overlay
        /// gets a 40-unit top margin.
        /// </summary>
        private Task<int> HandleAdhocOrgSelection(RSurveyAdhocRoot adhocRoot)
        {
            var tcsOrgSelection = new TaskCompletionSource<int>();

            try
            {
                if (adhocRoot.promtOrganisation)
                {
                    var (items, isSubscriptionHierarchyActive) = SurveyAdhocManager.Instance.InitOrgSelection(adhocRoot, this.viewModel.AdhocParentId);

                    Device.BeginInvokeOnMainThread(() =>
                        this.gridOverlayAnswerSelection.InputTransparent = false);

                    this.adhocOrgSelectionOverlayContentView = new OrgSelectionContentView(this.gridOverlayAnswerSelection, items,
                        isSubscriptionHierarchyActive, LabelManager.Instance.GetLabel<RSurveyLabels>("surPreQuestionTextDepartment"))
                    {
                        Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 40, 0, 0) : new Thickness(0)
                    };
                    this.adhocOrgSelectionOverlayContentView.EnableCloseButton(false);

                    this.adhocOrgSelectionOverlayContentView.Show(new EventHandler<SelectedItemChangedEventArgs>((sender, args) =>
                    {
                        int parsedInt;
                        ROrganisation org;
                        object item = args.SelectedItem;

                        if (item != null)
                        {
                            org = item as ROrganisation;
                            if (org == null)
                            {
                                return;
                            }
                        }
                        else
                        {
                            throw new Exception("Selected item was not an organisation (null)");
                        }

                        // The organisation's oId string is parsed to the int that
                        // UpdateAdhocPreAnswer receives.
                        if(int.TryParse(org.oId, out parsedInt))
                        {
                            tcsOrgSelection.SetResult(parsedInt);
                        }
                        else
                        {
                            throw new Exception("Could not parse organisation id");
                        }
                    }), false);
                }
                else
                {
                    tcsOrgSelection.SetResult(0);
                }
            }
            catch(Exception e)
            {
                tcsOrgSelection.SetException(e);
            }

            return tcsOrgSelection.Task;
        }

        /// <summary>
        /// Returns the chosen date as formatted by DateFormatter, or an empty string when no date
        /// prompt is configured. An info dialog is awaited first.
        /// </summary>
        private async Task<string> HandleAdhocDateSelection(RSurveyAdhocRoot adhocRoot)
        {
            var tcsDateSelection = new TaskCompletionSource<string>();

            try
            {
                if (adhocRoot.promtDate)
                {
                    await this.HandlePreDateSelectionInfoDialog();

                    SetLoadingStatusText(LabelManager.Instance.GetLabel<RSurveyLabels>("surPreQuestionTextDate"));
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // On iOS a DatePicker is added to its own overlay grid and focused on the
                        // main thread to open it. Losing focus removes it and completes the task
                        // with its date.
                        DatePicker datePicker = new DatePicker()
                        {
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(20, 20)
                        };

                        this.gridOverlayAdhocDateSelection.Children.Add(datePicker);
                        datePicker.Unfocused += new EventHandler<FocusEventArgs>((sender, args) =>
                        {
                            if (this.gridOverlayAdhocDateSelection.Children.Contains(sender as View))
                            {
                                if (sender is DatePicker databasePicker)
                                {
                                    this.gridOverlayAdhocDateSelection.Children.Remove(databasePicker);
                                }
                            }

                            var time = ((DatePicker) sender).Date;

                            // TrySetResult ignores any later Unfocused event once the task is
                            // complete.
                            tcsDateSelection.TrySetResult(DateFormatter.ParseDateTimeToPTAEffectiveFormatString(time));
                        });

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            datePicker.Focus();
                        });
                    }
                    else if (Device.RuntimePlatform == Device.Android)
                    {
                        // On Android the native date dialog opens on today's date, and its
                        // callback completes the task.
                        DependencyService.Get<IDatePickerDialog>().ShowDatePicker(DateTime.Today.Year, DateTime.Today.Month,
                            DateTime.Today.Day, (time) =>
                            {
                                tcsDateSelection.SetResult(DateFormatter.ParseDateTimeToPTAEffectiveFormatString(time));
                            });
                    }
                }
                else
                {
                    tcsDateSelection.SetResult(string.Empty);
                }
            }
            catch(Exception e)
            {
                tcsDateSelection.SetException(e);
            }

            return await tcsDateSelection.Task;

        }

        /// <summary>
        /// Completes when the info dialog's OK is tapped, so the date picker opens only after the
        /// user has read the hint.
        /// </summary>
        private Task HandlePreDateSelectionInfoDialog()
        {
            TaskCompletionSource<Boolean> tcsPreDialogDateSelection = new TaskCompletionSource<bool>();

            DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("common_label_select_date"),
                LabelManager.Instance.GetLabel<RSurveyLabels>("surPreQuestionTextDate"),
                "Ok", null, (s) => tcsPreDialogDateSelection.SetResult(true));
            
            return tcsPreDialogDateSelection.Task;
        }

        /// <summary>
        /// Opens the comment page for the current packet. Closing it and a successful upload both
        /// lead to CloseCommentPage. Failures while building or pushing the page are shown in an
        /// alert.
        /// </summary>
        private async Task AddCommentView()
        {
            try
            {
                var detailsDict = CommentManager.Instance.GetDetailsDictionary_TypeSurvey(this.currentPacketTreeId);

                this.commentPage = new CommentPage(detailsDict, SurveyManagementManager.Instance.GetSurveyPacketName(this.currentPacketTreeId),
                    this.currentPacketTreeId, InstructionConfigManager.Instance.UserMaySendAnonymousComment(), "survey", true)
                {
                    ClosedPage = this.CloseCommentPage, CommentUploadFinishedSuccessfully = this.CloseCommentPage
                };

                await Navigation.PushModalAsync(commentPage);
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("Error"), e.Message, "Ok", null);
            }
        }

        /// <summary>
        /// The flag is set before popping, so the OnAppearing that follows returns early and keeps
        /// the current answers on screen.
        /// </summary>
        private async Task CloseCommentPage()
        {
            this.commentPagePopped = true;
            await Navigation.PopModalAsync();
        }
    }
}
