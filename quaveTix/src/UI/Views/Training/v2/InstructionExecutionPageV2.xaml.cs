/*
 * Hosts a landscape page that runs a training instruction inside a hybrid web view: the web
 * content drives the pages, and this code reacts through callbacks registered in the constructor.
 * The view model holds the current page state as a TopicExecutionObject deserialized from JSON
 * that the web view pushes, and the back, next and exit handlers consult that state before
 * forwarding clicks to the web view. Document instructions add a load-and-open step that gates
 * moving on, and timed instructions start a one-second countdown. Each path that closes the page
 * calls CleanupBeforePagePop before PopModalAsync, so static hooks and platform settings are
 * reset. A fading menu gives access to comments and attachments.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using LocalizationPortableLib;
using Newtonsoft.Json;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Interfaces;
using quaveTix.Manager.Api.Response;
using quaveTix.Manager.data.comment;
using quaveTix.Manager.UI;
using quaveTix.Models.Training;
using quaveTix.UI.Helper;
using quaveTix.UI.Models;
using quaveTix.UI.ViewModel;
using quaveTix.UI.Views.Attachments.AttachmentsOverviewList;
using quaveTix.UI.Views.Comment;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.CustomViews.HybridWebView;
using quaveTix.UI.Views.Training.Overview;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Training.v2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstructionExecutionPageV2 : LandscapeContentPage
    {
        /// <summary>
        /// Overlay showing elapsed and remaining execution time. ShowDetailedTimeView adds it to or
        /// removes it from column 0, row 1 of the root grid, and tapping the overlay also removes
        /// it.
        /// </summary>
        readonly InstructionTimeDetailView timeDetailView;
        /// <summary>
        /// Menu overlay with comment and attachment entries. It starts input-transparent, and
        /// MenuButtonClicked fades it in and out.
        /// </summary>
        readonly InstructionMenuContentView menuContentView;
        /// <summary>
        /// The comment page pushed most recently. HandleCommentFinished compares the popped page
        /// against it before exiting the instruction.
        /// </summary>
        private CommentPage commentPage;

        /// <summary>
        /// Set through SetGroupInstructionCallback. ExitInstruction invokes it with tId after the
        /// pop, only for group instructions whose previous page is a ModulePage or a
        /// TrainingOverviewPageV2. A null value is skipped.
        /// </summary>
        private Func<string, Task> performGroupInstructionConfirmationCallback;

        // ReSharper disable once InconsistentNaming
        readonly string tId;
        /// <summary>
        /// tId and revisionDate identify the instruction whose document HandleDocumentLoading
        /// fetches.
        /// </summary>
        readonly string revisionDate;

        /// <summary>
        /// True while a show or hide animation runs. MenuButtonClicked ignores taps until the
        /// animation's finished callback clears it, so the open state cannot flip twice during one
        /// fade.
        /// </summary>
        bool menuAnimationLocked;
        bool isMenuOpen;
        /// <summary>
        /// Keeps the clock icon fade loop from the constructor running. CleanupBeforePagePop sets
        /// it to false, which ends the loop.
        /// </summary>
        bool timeIconAnimationShouldRun;

        /// <summary>
        /// Created once by HandleExecutionTime. maxTimeSpan holds the remaining time and drops by
        /// one second on each tick.
        /// </summary>
        System.Timers.Timer timer;
        TimeSpan maxTimeSpan;

        /// <summary>
        /// Static, so all instances of this page share it, and the constructor resets it. Once the
        /// user confirms the last-question dialog of a point-percentage instruction,
        /// CheckDoNextClick refuses further next clicks.
        /// </summary>
        static bool _pointPercentageLastQuestionConfirmed;

        /// <summary>
        /// Object id of the loaded document metadata. HandleDocumentLoading sets it, and
        /// CleanupBeforePagePop uses it to remove the stored document data.
        /// </summary>
        private string documentMetaDataObjectId;
        private readonly bool isGroupInstruction;

        /// <summary>
        /// Created in the constructor and used as the binding context. Its PageObject holds the
        /// page state that every navigation handler checks.
        /// </summary>
        InstructionExecutionViewModelV2 ViewModel { get; }

       /// <summary>
       /// True until a document has been shown once. After that, the metadata is requested with
       /// this flag false.
       /// </summary>
       private bool loadDocumentRemote = true;

        /// <summary>
        /// Builds the page. documentInstruction enables the document workflow, groupInstruction
        /// enables the group confirmation in ExitInstruction, and tId with revisionDate are used
        /// only for document loading and the group callback. The loading overlay is shown at once
        /// and hidden later through the EnableInitialLoadingOverlay callback.
        /// </summary>
        public InstructionExecutionPageV2(string url, bool documentInstruction = false, bool groupInstruction = false, string tId = null, string revisionDate = null)
        {
            InitializeComponent();

            isGroupInstruction = groupInstruction;
            this.tId = tId;
            this.revisionDate = revisionDate;

            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the web view gets the native full-screen container, whose visibility
                // SetVideoContainerVisibility toggles.
                hybridWebView.NativeAndroidRelativeLayoutWrapper = AndroidVideoFullScreenContainer.Content;
            }

            if (documentInstruction)
            {
                // Document instructions listen for app state changes, so that a resume reported to
                // AppStateChanged marks the document as opened.
                SAM.ListenForAppBackgroundEvents = true;
                SAM.AppStateChanged = AppStateChanged;

                if (Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS, a "fileOpened" message from AttachmentDisplayPage marks the document
                    // as opened and switches the button to its reopen text. CleanupBeforePagePop
                    // removes this subscription.
                    MessagingCenter.Subscribe<AttachmentDisplayPage>(this, "fileOpened", (page) =>
                    {
                        ViewModel.DocumentWasOpen = true;
                        ViewModel.OpenDownloadDocumentButtonText = Localize.GetString("topic_exe_v2_document_reopen");
                    });
                }
            }
            
            // Clears the static last-question flag, so a confirmation made on an earlier instance
            // does not block the next button here.
            _pointPercentageLastQuestionConfirmed = false;

            
            // Shows the overlay on the main thread without awaiting the result, since a
            // constructor cannot await.
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await EnableInitialLoadingOverlay(true);
            });

            MenuButton.SetTapCallback(MenuButtonClicked);

            // Created before the view model, because the view model's availability callbacks write
            // into menuContentView's view model.
            menuContentView = new InstructionMenuContentView(MenuCommentTapped, MenuAttachmentTapped)
            {
                InputTransparent = true
            };

            // Tapping the menu content itself also toggles the menu.
            menuContentView.ViewModel.ContentViewTappedCallback = MenuButtonClicked;

            // The three callbacks report comment availability, the attachment list and the
            // progress text. The badge shows the attachment count, or an empty string when the
            // list is null.
            ViewModel = new InstructionExecutionViewModelV2(url, documentInstruction, (hasCommentView) =>
                                                            {
                                                                menuContentView.ViewModel.IsCommentViewAvailable = hasCommentView;
                                                            },
                                                            (hasAttachments, attachments) =>
                                                            {
                                                                menuContentView.ViewModel.IsAttachmentViewAvailable = hasAttachments;
                                                                menuContentView.ViewModel.AttachmentButtonBadgeCount = attachments != null ? attachments.Count.ToString() : string.Empty;
                                                            },
                                                            (pbProgressText) =>
                                                            {
                                                                ProgressBarContentView.ProgressBarTextColor = "#000000";
                                                                ProgressBarContentView.ProgressBarText = pbProgressText;
                                                            });
            LabelSlideTitle.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    DependencyService.Get<IMessageHelper>().DisplayAlert(
                        Localize.GetString("topic_exe_page_title_dialog"),
                        ViewModel.PageObject.PageTitle, "Ok", null);
                })
            });

            // When the menu is available, the header gets 10 and 30 star columns; otherwise it
            // gets 0 and 40. Either way the two columns total 40 stars. The menu overlay is added
            // to or removed from column 0, row 1 without being added twice.
            ViewModel.MenuVisibilityChangeListener = (menuAvailable =>
            {
                if (menuAvailable)
                {
                    this.ViewModel.HeaderMenuColumnWidth = new GridLength(10, GridUnitType.Star);
                    this.ViewModel.HeaderTitleColumnWidth = new GridLength(30, GridUnitType.Star);

                    if (!gridRootLayout.Children.Contains(menuContentView))
                    {
                        gridRootLayout.Children.Add(menuContentView, 0, 1);
                    }
                }
                else
                {
                    this.ViewModel.HeaderMenuColumnWidth = new GridLength(0, GridUnitType.Star);
                    this.ViewModel.HeaderTitleColumnWidth = new GridLength(40, GridUnitType.Star);

                    if (gridRootLayout.Children.Contains(menuContentView))
                    {
                        gridRootLayout.Children.Remove(menuContentView);
                    }
                }
            });

            // These static hooks on TopicExecutionObject route instruction-finished and
            // execution-time events to this instance. CleanupBeforePagePop sets them back to null.
            TopicExecutionObject.InstructionFinishedAction = HandleLastPageConfirmation;
            TopicExecutionObject.Time.InstructionHasExecutionTime = HandleExecutionTime;

            timeDetailView = new InstructionTimeDetailView();
            timeDetailView.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command((obj) =>
                {
                    if (gridRootLayout.Children.Contains(timeDetailView))
                    {
                        gridRootLayout.Children.Remove(timeDetailView);
                    }
                })
            });

            // Wires the header buttons to the handlers below. The open-document command is set
            // only for document instructions.
            ViewModel.SetBackCommand(Handle_BackClicked);
            ViewModel.SetNextCommand(Handle_NextClicked);
            ViewModel.SetExitClicked(Handle_ExitClicked);
            ViewModel.SetTimeDetailCallback(ShowDetailedTimeView);

            if (ViewModel.IsDocumentInstruction)
            {
                ViewModel.SetOpenDownloadDocumentCommand(InitDocumentHandling);
            }


            // Fades the clock icon between opacity 1 and 0 over 2.5 seconds each way until
            // timeIconAnimationShouldRun turns false. The locked flag keeps a second fade from
            // starting before the running one completes.
            ViewModel.SetTimeAnimationIconCallback(async () =>
            {
                timeIconAnimationShouldRun = true;

                bool locked = false;
                while (timeIconAnimationShouldRun)
                {
                    if (iconTime.Opacity >= 1 && !locked)
                    {
                        locked = true;
                        await iconTime.FadeTo(0, 2500, Easing.Linear).ContinueWith((arg) =>
                        {
                            locked = false;
                        });
                    }
                    else if (!locked)
                    {
                        locked = true;
                        await iconTime.FadeTo(1, 2500, Easing.Linear).ContinueWith((arg) =>
                        {
                            locked = false;
                        });
                    }
                }
            });

            BindingContext = ViewModel;

            // Registers the handlers the web view calls, by position: overlay toggle, JSON page
            // update, certificate decision, no-answer warning, last page, no time left, cancel
            // received, and full-screen video.
            hybridWebView.RegisterCallbacks(
                EnableInitialLoadingOverlay,
                HandleJsonObjectUpdate,
                HandleInvalidServerCertificate,
                ShowNoAnswerSelectedDialog,
                HandleLastPageConfirmation,
                HandleNoTimeLeft,
                ClosePageAfterCanceledReceived,
                SetVideoContainerVisibility);
        }

        /// <summary>
        /// Must be called before the instruction ends if ExitInstruction is to run the group
        /// confirmation; without it the callback is skipped.
        /// </summary>
        public void SetGroupInstructionCallback(Func<string, Task> performGroupInstructionConfirmation)
        {
            this.performGroupInstructionConfirmationCallback = performGroupInstructionConfirmation;
        }

        /// <summary>
        /// Hides the navigation bar every time the page appears, including after
        /// MenuAttachmentTapped turned it on. On Android it also hides the status bar, forces
        /// landscape and returns early, so the reopen-text update below runs only on other
        /// platforms.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // assure that we never ever show navigation bar in topic execution menu
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            if (Device.RuntimePlatform == Device.Android)
            {
                DependencyService.Get<IStatusBarHelper>().SetStatusBarVisibility(false);
                DependencyService.Get<IDeviceOrientation>().SetLandscape();
                return;
            }

            // If the user clicks the "open document" button apparently without recognizing the changed text
            if (ViewModel.IsDocumentInstruction && ViewModel.DocumentWasOpen)
            {
                ViewModel.OpenDownloadDocumentButtonText = Localize.GetString("topic_exe_v2_document_reopen");
            }
        }

        /// <summary>
        /// Toggles the menu with a 400 ms opacity animation at a 10 ms rate. Input is enabled only
        /// after the fade-in finishes and disabled after the fade-out, so taps reach the page
        /// beneath while the menu is hidden.
        /// </summary>
        void MenuButtonClicked()
        {
            if (menuAnimationLocked)
            {
                return;
            }

            if (!isMenuOpen)
            {
                menuAnimationLocked = true;

                new Animation(v => menuContentView.Opacity = v, 0, 1, Easing.Linear).Commit(
                              menuContentView, "Show", 10, 400, finished: (l, r) =>
                              {
                                  menuAnimationLocked = false;
                                  isMenuOpen = true;

                                  Device.BeginInvokeOnMainThread(() =>
                                  {
                                      menuContentView.InputTransparent = false;
                                  });
                              });
            }
            else
            {
                menuAnimationLocked = true;

                new Animation(v => menuContentView.Opacity = v, 1, 0, Easing.Linear).Commit(
                              menuContentView, "Hide", 10, 400, finished: (l, r) =>
                              {
                                  menuAnimationLocked = false;
                                  isMenuOpen = false;

                                  Device.BeginInvokeOnMainThread(() =>
                                  {
                                      menuContentView.InputTransparent = true;
                                  });
                              });
                              
            }
        }

        /// <summary>
        /// Must run before each PopModalAsync of this page. It releases the web view, clears the
        /// static hooks and ModulePage.GotRemoteData, stops the icon loop, hides the menu and
        /// restores the Android status bar and default orientation.
        /// </summary>
        private void CleanupBeforePagePop()
        {
            hybridWebView.Cleanup();

            // Reset so that the next instruction run starts with the finished flag cleared and
            // with no handlers bound to this closed page.
            TopicExecutionObject.FinishedAlreadySetTrue = false;
            TopicExecutionObject.InstructionFinishedAction = null;
            TopicExecutionObject.Time.InstructionHasExecutionTime = null;

            ModulePage.GotRemoteData = false;
            timeIconAnimationShouldRun = false;
            menuContentView.IsVisible = false;

            if (Device.RuntimePlatform == Device.Android)
            {
                DependencyService.Get<IStatusBarHelper>().SetStatusBarVisibility(true);
                DependencyService.Get<IDeviceOrientation>().SetDefault();
            }

            if (ViewModel.IsDocumentInstruction)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    MessagingCenter.Unsubscribe<AttachmentDisplayPage>(this, "fileOpened");
                }

                // No id is recorded unless document metadata loaded successfully.
                if (!string.IsNullOrWhiteSpace(documentMetaDataObjectId))
                {
                    InstructionManager.Instance.RemoveDocumentData(documentMetaDataObjectId);
                }
            }
        }

        /// <summary>
        /// A request to hide an overlay that is already hidden returns at once. Otherwise the
        /// visibility is set on the main thread, and a 100 ms delay follows before the task
        /// completes.
        /// </summary>
        async Task EnableInitialLoadingOverlay(bool enabled)
        {
            if (!GridLoadingOverlay.IsVisible && !enabled)
            {
                return;
            }
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                GridLoadingOverlay.IsVisible = enabled;
                await Task.Delay(100);
            });
        }

        /// <summary>
        /// Called by the web view with the user's certificate decision. The overlay is hidden
        /// first. Declining closes the page, and accepting reloads the web view with manual trust.
        /// </summary>
        async Task HandleInvalidServerCertificate(bool trust)
        {
            await EnableInitialLoadingOverlay(false);

            if (!trust)
            {
                CleanupBeforePagePop();
                await Navigation.PopModalAsync();
            }
            else
            {
                hybridWebView.ReloadDueToManualSslTrust();
            }
        }

        /// <summary>
        /// Runs on each size change. Example: a 1024 by 768 allocation gives document button frames
        /// 512 wide and turns portrait mode off.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            ViewModel.DocumentButtonsFrameWidth = width > 0 ? width / 2 : 0;
            ViewModel.IsPortraitModeEnabled = height > width;

            // Must follow the IsPortraitModeEnabled update, because the iPhone X margins depend on
            // it.
            SetupIPhoneMargin();

            if ((timeDetailView != null) && (timeDetailView.ViewModel != null))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Android sizes the time progress bar as half the display height in pixels;
                    // other platforms use half the display width.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        timeDetailView.ViewModel.ProgressBarWidth = DependencyService.Get<IScreenSizeHelper>().GetDisplayHeightPx() / 2.0;
                        return;
                    }

                    timeDetailView.ViewModel.ProgressBarWidth = DependencyService.Get<IScreenSizeHelper>().GetDisplayWidthPx() / 2.0;
                });
            }

            // Aligns the menu's left column with the header's left margin.
            this.menuContentView.ViewModel.MenuLeftColumnWidth = this.ControlHeader.Margin.Left;
        }

        /// <summary>
        /// Replaces the whole page state with the JSON sent by the web view. If deserialization
        /// throws, the exception is logged and the previous PageObject stays.
        /// </summary>
        void HandleJsonObjectUpdate(string json)
        {
            try
            {
                Logger.WriteLine("json " + json);
                this.ViewModel.PageObject = JsonConvert.DeserializeObject<TopicExecutionObject>(json);
            }
            catch (Exception exc)
            {
                Logger.WriteLine("json des: exc " + exc);
            }
        }

        /// <summary>
        /// iPhone X margins depend on orientation. Tablets and all other devices use fixed top
        /// margins with the default web view margin.
        /// </summary>
        private void SetupIPhoneMargin()
        {
            if (DeviceInfoManager.IsIphoneX())
            {
                if (this.ViewModel.IsPortraitModeEnabled)
                {
                    this.ViewModel.ControlHeaderMargin = InstructionExecutionViewModelV2.MarginControlHeaderIphoneXPortrait;
                    this.ViewModel.WebViewMargin = InstructionExecutionViewModelV2.MarginWebViewIphoneXPortrait;
                }
                else
                {
                    this.ViewModel.ControlHeaderMargin = InstructionExecutionViewModelV2.MarginControlHeaderIphoneXLandscape;
                    this.ViewModel.WebViewMargin = InstructionExecutionViewModelV2.MarginWebViewIphoneXLandscape;
                }
            }
            else if (DeviceInfoManager.IsTablet())
            {
                this.ViewModel.ControlHeaderMargin = InstructionExecutionViewModelV2.TopMarginIPad;
                this.ViewModel.WebViewMargin = InstructionExecutionViewModelV2.WebViewMarginDefault;
            }
            else
            {
                this.ViewModel.ControlHeaderMargin = InstructionExecutionViewModelV2.TopMarginDefault;
                this.ViewModel.WebViewMargin = InstructionExecutionViewModelV2.WebViewMarginDefault;
            }
        }

        /// <summary>
        /// Does nothing until a page state with buttons exists. CheckDoNextClick may show dialogs
        /// and change visibility first. Forward permission is checked only after it returns true,
        /// and only then is the click forwarded to the web view.
        /// </summary>
        async Task Handle_NextClicked()
        {
            if (ViewModel.PageObject == null || ViewModel.PageObject.Buttons == null)
            {
                return;
            }

            if (await CheckDoNextClick())
            {
                if (!ViewModel.PageObject.Buttons.CanNavigateForward)
                {
                    return;
                }

                hybridWebView.PerformNextClick();
            }
        }

        /// <summary>
        /// Resolves through a TaskCompletionSource so that dialog branches can answer later from
        /// their callbacks. Branches are tried in order: an unwatched video blocks the click with a
        /// toast, a document instruction needs the document opened or an explicit proceed, and a
        /// point-percentage instruction asks for confirmation on the last question. Everything else
        /// allows the click.
        /// </summary>
        Task<bool> CheckDoNextClick()
        {
            TaskCompletionSource<bool> doNextClickTaskSource = new TaskCompletionSource<bool>();
            // Video is unwatched:
            if(!ViewModel.PageObject.IsVideoWatched)
            {
                DependencyService.Get<IMessageHelper>().DisplayToast(Localize.GetString("topic_exe_v2_video_not_watched_hint"), true);
                doNextClickTaskSource.SetResult(false);
            }
            // Instruction is a document:
            else if(ViewModel.IsDocumentInstruction)
            {
                // The page state forbids moving forward, so the click is refused without any
                // message.
                if(!ViewModel.PageObject.Buttons.CanNavigateForward)
                {
                    doNextClickTaskSource.SetResult(false);
                }
                else if (!ViewModel.DocumentWasOpen)
                {
                    // The document was never opened. The positive choice proceeds anyway, and the
                    // negative choice opens the document.
                    DependencyService.Get<IMessageHelper>().DisplayAlert("Info",
                                                                         $"{ViewModel.DocumentInstructionInfoTitleLabel} {Localize.GetString("topic_exe_v2_did_not_opened_document_hint")}",
                                                                         Localize.GetString("common_label_proceed"),
                                                                         Localize.GetString("topic_exe_v2_dialog_selection_view_document"),
                                                                         async (s, posSelection) =>
                                                                         {
                                                                             // Proceeding hides the next button, the separator
                                                                             // and the document overlay, plus the cancel button
                                                                             // unless the user must confirm the instruction, and
                                                                             // then allows the click.
                                                                             if (posSelection)
                                                                             {
                                                                                // When it is not required to confirm the instruction yourself the cancel button
                                                                                // shouldn't be shown when the instruction is finished
                                                                                if (!InstructionConfigManager.Instance.UserNeedToConfirmInstruction())
                                                                                {
                                                                                    ViewModel.IsCancelButtonVisible = false;
                                                                                }

                                                                                ViewModel.IsCancelButtonSeparatorVisible = false;
                                                                                ViewModel.IsDocumentInstructionOverlayVisible = false;
                                                                                ViewModel.IsNextButtonVisible = false;
                                                                                
                                                                                doNextClickTaskSource.SetResult(true);
                                                                             }
                                                                             else
                                                                             {
                                                                                 // Viewing the document keeps the overlay visible,
                                                                                 // refuses the click at once and loads the document
                                                                                 // afterwards.
                                                                                 ViewModel.IsDocumentInstructionOverlayVisible = true;
                                                                                 doNextClickTaskSource.SetResult(false);

                                                                                 await HandleDocumentLoading();
                                                                             }
                                                                         });
                }
                else
                {
                    // When it is not required to confirm the instruction yourself the cancel button
                    // shouldn't be shown when the instruction is finished
                    if (!InstructionConfigManager.Instance.UserNeedToConfirmInstruction())
                    {
                        ViewModel.IsCancelButtonVisible = false;
                    }

                    ViewModel.IsCancelButtonSeparatorVisible = false;
                    ViewModel.IsNextButtonVisible = false;
                    ViewModel.IsDocumentInstructionOverlayVisible = false;

                    doNextClickTaskSource.SetResult(true);
                }
            }
            // Point percentage last question handling:
            else if(ViewModel.PageObject.PointPercent && ViewModel.PageObject.Questions != null && !_pointPercentageLastQuestionConfirmed)
            {
                // Only the last question asks for confirmation. OK stores the static flag and
                // allows the click. Cancel refuses it and leaves the flag false, so the dialog
                // appears again next time.
                if(ViewModel.PageObject.Questions.IsLasQuestion)
                {
                    DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("common_label_attention"),
                                                                            Localize.GetString("topic_exe_v2_last_question_msg"),
                                                                            "Ok", Localize.GetString("Cancel"),
                                                                            (posSelection) =>
                                                                            {
                                                                                _pointPercentageLastQuestionConfirmed = posSelection;
                                                                                doNextClickTaskSource.SetResult(posSelection);
                                                                            });
                }
                else
                {
                    doNextClickTaskSource.SetResult(true);
                }
            }
            // Point percentage last question handling after clicking on Ok on the dialog:
            else if(ViewModel.PageObject.PointPercent && ViewModel.PageObject.Questions != null && _pointPercentageLastQuestionConfirmed)
            {
                doNextClickTaskSource.SetResult(false);
            }
            else
            {
                doNextClickTaskSource.SetResult(true);
            }

            return doNextClickTaskSource.Task;
        }

        /// <summary>
        /// Back is ignored without page state and blocked with a toast while the video is
        /// unwatched. Otherwise it is forwarded to the web view only when the page state allows
        /// going back.
        /// </summary>
        void Handle_BackClicked()
        {
            if(ViewModel.PageObject == null || ViewModel.PageObject.Buttons == null)
            {
                return;
            }
            if(!ViewModel.PageObject.IsVideoWatched)
            {
                DependencyService.Get<IMessageHelper>().DisplayToast(Localize.GetString("topic_exe_v2_video_not_watched_hint"), true);
                return;
            }
            if(ViewModel.PageObject.Buttons.CanNavigateBack)
            {
                hybridWebView.PerformBackClick();
            }
        }

        /// <summary>
        /// Without page state, the page closes at once and the pop is not awaited. When cancelling
        /// is allowed, a confirmation comes first. Otherwise the page closes only when there is no
        /// session, and a toast explains the refusal when there is one.
        /// </summary>
        void Handle_ExitClicked()
        {
            if (ViewModel.PageObject == null || ViewModel.PageObject.Buttons == null)
            {
                CleanupBeforePagePop();
                Navigation.PopModalAsync();
                return;
            }

            if (ViewModel.PageObject.Buttons.UserMayCancelInstruction)
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("common_label_warning"),
                                                                        Localize.GetString("topic_exe_v2_exit_dialog_msg"),
                                                                        Localize.GetString("topic_exe_v2_exit_dialog_pos_selection"),
                                                                        Localize.GetString("topic_exe_v2_exit_dialog_neg_selection"),
                                                                        async (s, posSelection) =>
                                                                        {
                                                                            if (posSelection)
                                                                            {
                                                                                await EnableInitialLoadingOverlay(true);
                                                                                // The web view performs the cancel.
                                                                                // ClosePageAfterCanceledReceived, one of the
                                                                                // callbacks registered with it, hides the overlay
                                                                                // and closes the page.
                                                                                hybridWebView.PerformCancelClick();
                                                                            }
                                                                        });
            }
            else
            {
                if (!ViewModel.PageObject.HasSession)
                {
                    MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        CleanupBeforePagePop();
                        
                        await Navigation.PopModalAsync();
                    });
                }
                else
                {
                    DependencyService.Get<IMessageHelper>().DisplayToast(Localize.GetString("topic_exe_v2_not_allowed_to_cancel_hint"), true);
                }
            }
        }

        /// <summary>
        /// After the user acknowledges the info alert, hides the overlay shown by the exit
        /// confirmation, cleans up and closes the page.
        /// </summary>
        void ClosePageAfterCanceledReceived()
        {
            DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("common_label_info"),
                                                                    Localize.GetString("topic_exe_v2_last_page_dialog_msg"),
                                                                    "Ok", null,
                                                                    async (s, posSelection) =>
                                                                    {
                                                                        await EnableInitialLoadingOverlay(false);

                                                                        CleanupBeforePagePop();
                                                                        await Navigation.PopModalAsync();
                                                                    });
        }

        async Task ShowNoAnswerSelectedDialog()
        {
            await DisplayAlert(Localize.GetString("common_label_warning"),
                               Localize.GetString("topic_exe_v2_no_answer_selected_msg"), "OK");
        }

        /// <summary>
        /// Reached through TopicExecutionObject.InstructionFinishedAction or the web view callback.
        /// When comments after training are allowed, the comment page replaces the final alert, and
        /// ExitInstruction runs once that page finishes. Otherwise an alert titled with the
        /// instruction title appears, and OK exits.
        /// </summary>
        async Task HandleLastPageConfirmation(bool confirmedWithYes)
        {
            if (InstructionConfigManager.Instance.UserMayWriteCommentAfterTraining())
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () => { await ShowCommentViewAfterTopicExecution(); });
                }
                else
                {
                    await ShowCommentViewAfterTopicExecution();
                }

                return;
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // A false confirmedWithYes puts the no-success text in front of the usual
                // last-page message.
                var info = confirmedWithYes ? Localize.GetString("topic_exe_v2_last_page_dialog_msg") : Localize.GetString("topic_exe_v2_last_page_dialog_no_success_msg") + Localize.GetString("topic_exe_v2_last_page_dialog_msg");
                DependencyService.Get<IMessageHelper>().DisplayAlert(ViewModel.PageObject.Title,
                                                                        info,
                                                                        "Ok", null,
                                                                        async (s, posSelection) =>
                                                                        {
                                                                            await ExitInstruction();
                                                                        });
            });
        }

        /// <summary>
        /// Clears both navigation permissions on the page state before the alert, so later back and
        /// next clicks are ignored. Acknowledging the alert closes the page.
        /// </summary>
        void HandleNoTimeLeft()
        {
            ViewModel.PageObject.Buttons.CanNavigateBack = false;
            ViewModel.PageObject.Buttons.CanNavigateForward = false;

            Logger.WriteLine("received no_time_left");
            DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("topic_exe_v2_time_left_dialog_title"),
                                                                    Localize.GetString("topic_exe_v2_time_left_dialog_msg"),
                                                                    "Ok", null,
                                                                    async (s, posSelection) =>
                                                                    {
                                                                        CleanupBeforePagePop();
                                                                        
                                                                        await Navigation.PopModalAsync();
                                                                    });
        }

        /// <summary>
        /// Starts the countdown only on the first call that brings a positive remaining time. Later
        /// calls are ignored because timer is already set.
        /// </summary>
        void HandleExecutionTime(TopicExecutionObject.Time timeObject)
        {
            if (timer == null && timeObject != null && timeObject.RemainingExecutionTime > 0)
            {
                timeDetailView.ViewModel.MaxSeconds = timeObject.MaxTopicTime;

                // The countdown starts from the remaining time, not the maximum.
                maxTimeSpan = TimeSpan.FromSeconds(timeObject.RemainingExecutionTime);
                Logger.WriteLine("Init timer with MaxTime " + timeObject.MaxTopicTime.ToString());
                Logger.WriteLine("Init timer with remainingTime " + timeObject.RemainingExecutionTime.ToString());

                if (timeObject.RemainingExecutionTime < timeObject.MaxTopicTime)
                {
                    Logger.WriteLine("already time passed " + timeObject.MaxTopicTime.ToString() + " remain: " + timeObject.RemainingExecutionTime.ToString());
                    // Pre-fills the elapsed ticks. Example: MaxTopicTime 600 and
                    // RemainingExecutionTime 420 start Ticks at 180, with a remaining span of 7
                    // minutes.
                    timeDetailView.ViewModel.Ticks = timeObject.MaxTopicTime - timeObject.RemainingExecutionTime;
                }

                timer = new System.Timers.Timer();
                // Runs every second on a pool thread, as System.Timers.Timer raises Elapsed there.
                // Each tick subtracts one second, adds one tick and publishes the remaining span
                // as text. Starting from 420 seconds, TimeLeft reads 00:06:59 after the first
                // tick.
                timer.Elapsed += new ElapsedEventHandler((sender, e) =>
                {
                    maxTimeSpan = maxTimeSpan.Add(-TimeSpan.FromSeconds(1));
                    timeDetailView.ViewModel.Ticks = timeDetailView.ViewModel.Ticks + 1;
                    timeDetailView.ViewModel.TimeLeft = maxTimeSpan.ToString();

                    // The timer disables itself once the span drops below zero. With 420 seconds
                    // remaining, it stops on the 421st tick, when the span is minus one second.
                    if (maxTimeSpan.TotalSeconds < 0)
                    {
                        if (sender is System.Timers.Timer x)
                        {
                            x.Enabled = false;
                        }
                    }
                });

                timer.Interval = 1000;
                timer.Enabled = true;
            }
        }

        /// <summary>
        /// Toggles the time detail view in column 0, row 1 of the root grid.
        /// </summary>
        void ShowDetailedTimeView()
        {
            if (gridRootLayout.Children.Contains(timeDetailView))
            {
                gridRootLayout.Children.Remove(timeDetailView);
            }
            else
            {
                gridRootLayout.Children.Add(timeDetailView, 0, 1);
            }
        }

        /// <summary>
        /// Opens a comment page for the current page of the running instruction. The details are
        /// built from the user topic id, the topic id, the page id and the current page. Both
        /// upload success and closing pop the comment page and toggle the menu.
        /// </summary>
        private async Task MenuCommentTapped()
        {
            var dict = CommentManager.Instance.GetDetailsDictionary_TypeDuringExecution(ViewModel.PageObject.UtId,
                                                                                        ViewModel.PageObject.Tid,
                                                                                        ViewModel.PageObject.Page.Id,
                                                                                        ViewModel.PageObject.Page.Current);

            commentPage = new CommentPage(dict,
                                          ViewModel.PageObject.PageTitle,
                                          ViewModel.PageObject.UtId,
                                          InstructionConfigManager.Instance.UserMaySendAnonymousComment(),
                                          "usertopic",
                                          true)
            {
                CommentUploadFinishedSuccessfully = CommentUploadHandled,
                ClosedPage = CloseCommentPage
            };
            await Navigation.PushModalAsync(commentPage);
        }

        /// <summary>
        /// Opens the comment page after the instruction is done. Both upload success and closing go
        /// through HandleCommentFinished.
        /// </summary>
        private async Task ShowCommentViewAfterTopicExecution()
        {
            var dict = CommentManager.Instance.GetDetailsDictionary_TypeAfterExecution(ViewModel.PageObject.UtId, ViewModel.PageObject.Tid);

            commentPage = new CommentPage(dict,
                string.Empty,
                ViewModel.PageObject.UtId,
                InstructionConfigManager.Instance.UserMaySendAnonymousComment(),
                "usertopic",
                false
            )
            {
                CommentUploadFinishedSuccessfully = async () => { await HandleCommentFinished(); },
                ClosedPage = async () => { await HandleCommentFinished(); }
            };
            
            await Navigation.PushModalAsync(commentPage);
        }

        /// <summary>
        /// Pops the top modal and exits the instruction only when the popped page is the comment
        /// page pushed last. ExitInstruction then pops this page.
        /// </summary>
        private async Task HandleCommentFinished()
        {
            var page = await Navigation.PopModalAsync();
            if (page == commentPage)
            {
                await ExitInstruction();
            }
        }

        /// <summary>
        /// Pops the comment page opened from the menu, then toggles the menu through
        /// MenuButtonClicked once the pop completes.
        /// </summary>
        private async Task CommentUploadHandled()
        {
            await Navigation.PopModalAsync().ContinueWith((task) =>
            {
                MenuButtonClicked();
            });
        }

        /// <summary>
        /// Same behaviour as CommentUploadHandled, for a comment page that was closed.
        /// </summary>
        private async Task CloseCommentPage()
        {
            await Navigation.PopModalAsync().ContinueWith((task) =>
            {
                MenuButtonClicked();
            });
        }

        /// <summary>
        /// Converts the page's attachments to stored attachment ids, looks each one up in the
        /// database and drops ids that have no record, then shows the rest in a list inside a
        /// navigation page. Returns true after pushing, or shows the exception message and returns
        /// false when any step throws.
        /// </summary>
        private async Task<bool> MenuAttachmentTapped()
        {
            try
            {
                var realmAttachmentObjectIds = AttachmentManager.Instance.TopicExecutionAttachmentToRealmAttachment(
                    ViewModel.PageObject.Attachments, ViewModel.PageObject.Tid, ViewModel.PageObject.RevisionDate);
                var realm = DBManager.GetInstance();
                var attachmentOverviewList = new AttachmentOverviewListPage(
                    realmAttachmentObjectIds.Select((realmAttachmentObjectId) =>
                    {
                        return realm.Find<RAttachment>(realmAttachmentObjectId);
                    }).Where((a) =>
                    {
                        return a != null;
                    }).ToList(),
                    typeof(RAttachment),
                    ViewModel.PageObject.Tid,
                    "instruction_attachment", 
                    true,
                    true)
                {
                    // Closing the list toggles the menu through MenuButtonClicked.
                    PagePopListener = MenuButtonClicked
                };

                // Set back on
                NavigationPage.SetHasNavigationBar(this, true);
                NavigationPage.SetHasBackButton(this, true);
                await Navigation.PushModalAsync(new NavigationPage(attachmentOverviewList)
                                                {
                                                BarBackgroundColor = Colors.SAM_CDC,
                                                BarTextColor = Color.White
                                                });
                return await Task.FromResult(true);
            } catch (Exception e)
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert("Error", e.Message, "Ok", null);

                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// Shows or hides the Android full-screen video container on the main thread, as the web
        /// view requests.
        /// </summary>
        private void SetVideoContainerVisibility(bool isFullScreenVideoActive)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                AndroidVideoFullScreenContainer.IsVisible = isFullScreenVideoActive;
            });
        }

        /// <summary>
        /// Closes the page at the end of the instruction. For group instructions it checks the page
        /// below this one in the SAM navigation stack. A ModulePage skips its dashboard update, and
        /// a TrainingOverviewPageV2 is flagged to push the group confirmation page; in both cases
        /// the group callback runs with tId after the pop. Any other previous page, or a parent
        /// that is not SAM, skips the callback.
        /// </summary>
        private async Task ExitInstruction()
        {
            bool handleGroupConfirmationPagePush = false;

            // When done as a group instruction the TopicExecution was opened through ModulePage or
            // TrainingOverviewPage and the GroupConfirmationPage has to be pushed after
            if (isGroupInstruction)
            {
                var shell = this.RealParent as SAM;
                if (shell != null)
                {
                    var previousPage = NavigationManager.GeLastPageFromNavStack(shell);
                    if (previousPage is ModulePage)
                    {
                        ModulePage.SkipDashboardUpdate = true;
                        handleGroupConfirmationPagePush = true;
                    }
                    else if (previousPage is TrainingOverviewPageV2)
                    {
                        TrainingOverviewPageV2.GroupConfirmationPageHasToBePushed = isGroupInstruction;
                        handleGroupConfirmationPagePush = true;
                    }
                }
            }

            CleanupBeforePagePop();
            
            await Navigation.PopModalAsync();

            if (handleGroupConfirmationPagePush)
            {
                // push GroupConfirmationPage if needed
                performGroupInstructionConfirmationCallback?.Invoke(tId);
            }
        }

        /// <summary>
        /// Hardware back runs the exit handling and returns true, so the platform never pops the
        /// page by itself.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Handle_ExitClicked();

            return true;
        }
            
        /// <summary>
        /// Handles the open-document button. On failure, an alert offers exit or retry. Exit cleans
        /// up, closes the page, hides the overlay and restores the Android status bar and
        /// orientation. Retry calls this method again, so the loop repeats until a load succeeds or
        /// the user exits. On success the overlay is hidden.
        /// </summary>
        private async Task InitDocumentHandling()
        {
            var samFileGetResRes = await HandleDocumentLoading();

            if (!samFileGetResRes.Success)
            {
                DependencyService.Get<IMessageHelper>()
                                 .DisplayAlert(Localize.GetString("Error"),
                                               samFileGetResRes.Message,
                                               Localize.GetString("topic_exe_v2_exit_dialog_pos_selection"),
                                               Localize.GetString("common_label_try_again"),
                                               async (s, selection) =>
                                               {
                                                    if (selection)
                                                    {
                                                        CleanupBeforePagePop();
                                                        await Navigation.PopModalAsync();

                                                        Device.BeginInvokeOnMainThread(async () =>
                                                        {
                                                            await EnableInitialLoadingOverlay(false);
                                                        });

                                                        if (Device.RuntimePlatform == Device.Android)
                                                        {
                                                            DependencyService.Get<IStatusBarHelper>().SetStatusBarVisibility(true);
                                                            DependencyService.Get<IDeviceOrientation>().SetDefault();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        await InitDocumentHandling();

                                                        Device.BeginInvokeOnMainThread(async () =>
                                                        {
                                                            await EnableInitialLoadingOverlay(false);
                                                        });
                                                    }
                                               });
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await EnableInitialLoadingOverlay(false);
                });
            }
        }

        /// <summary>
        /// Loads the document metadata, then the document file by the metadata id, and opens the
        /// file with an open-in choice. The MIME type comes from the stored file extension. The
        /// overlay is shown and hidden only while the document has not yet been opened.
        /// </summary>
        private async Task<SamResponse> HandleDocumentLoading()
        {
            if (!ViewModel.DocumentWasOpen)
            {
                await EnableInitialLoadingOverlay(true);
            }

            SamResponse samFileResponse = null;
            var samMetaDataRes = await InstructionManager.Instance.LoadInstructionDocumentMetaData(this.tId,
                this.revisionDate, this.loadDocumentRemote);

            // CleanupBeforePagePop later uses the recorded id to remove the document data.
            if (samMetaDataRes.Success)
            {
                documentMetaDataObjectId = samMetaDataRes.ObjectId;
                samFileResponse = await InstructionManager.Instance.LoadInstructionDocument(tId,
                                                                                            revisionDate,
                                                                                            documentMetaDataObjectId);
                
                if (samFileResponse != null && samFileResponse.Success)
                {
                    // The metadata record is read from the database for its file extension.
                    // Without a record the document is not shown, although the returned response
                    // still reports success.
                    var docMetaData = DBManager.GetInstance().Find<RInstructionDocument>(documentMetaDataObjectId);
                    if (docMetaData != null)
                    {
                        // After the first successful display, metadata is requested with the
                        // remote flag false.
                        this.loadDocumentRemote = false;
                        await AttachmentManager.Instance.ShowAttachmentWithOpenInSelection(this,
                                                                                           "filename",
                                                                                           samFileResponse.FilePath,
                                                                                           MimeTypeHelper.GetMimeType(docMetaData.FileExtension));
                    }
                }
            }

            if (!ViewModel.DocumentWasOpen)
            {
                await EnableInitialLoadingOverlay(false);
            }

            // When the metadata load fails or no file response exists, a failure carrying the
            // generic unknown-error message is returned instead of null. InitDocumentHandling
            // reads Success from the result without a null check.
            return samFileResponse ?? new SamResponse
            {
                Success = false,
                Message = Localize.GetString("Unknown_error")
            };
        }

        /// <summary>
        /// For a document instruction, any resume event counts as the document having been opened,
        /// and the button switches to its reopen text.
        /// </summary>
        private void AppStateChanged(string state)
        {
            if (state == "OnResume")
            {
                if (ViewModel.IsDocumentInstruction)
                {
                    ViewModel.DocumentWasOpen = true;
                    ViewModel.OpenDownloadDocumentButtonText = Localize.GetString("topic_exe_v2_document_reopen");
                }
                    
            }
        }
    }
}
