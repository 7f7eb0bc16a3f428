/*
 * Runs a comment form whose single view model is shared by four prebuilt layouts: iOS and Android,
 * each in portrait and landscape. The page swaps Content among these layouts whenever its size
 * changes. The view model's subject and comment callbacks open one shared editor, and on iOS the
 * keyboard events resize that editor to fit between the header and the keyboard. Sending goes
 * through InitUpload, which checks the text, covers the form with a wait overlay, asks the user
 * through a dialog or action sheet, serializes a one-element JSON array of CommentData and hands
 * it to CommentManager. Closing, including the Android back button, asks for confirmation before
 * awaiting ClosedPage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using quaveTix.Core;
using quaveTix.Interfaces;
using quaveTix.Manager.data.comment;
using quaveTix.Models.Keyboard;
using quaveTix.UI.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Comment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentPage : SEContentPage
    {
        /// <summary>
        /// All four layouts are built once in Init and bind to the same view model, so entered text
        /// survives a rotation; only the layout matching the platform and orientation is set as
        /// Content.
        /// </summary>
        private CommentPortrait contentPortrait;
        private CommentLandscape contentLandscape;
        private CommentPortraitDroid contentPortraitDroid;
        private CommentLandscapeDroid contentLandscapeDroid;
        
        private readonly CommentPageViewModel viewModel;
        private IKeyboardHelper keyboardHelper;

        /// <summary>
        /// Set by the caller and awaited directly: the first when the success alert is dismissed,
        /// the second when closing is confirmed. They must be assigned before the user can reach
        /// those points.
        /// </summary>
        public Func<Task> CommentUploadFinishedSuccessfully;
        public Func<Task> ClosedPage;

        /// <summary>
        /// The details are passed unchanged into every upload payload. The anonymous flag decides
        /// whether the action sheet with an anonymous option is offered instead of the plain
        /// confirm dialog.
        /// </summary>
        private readonly List<Dictionary<string, object>> sourceDetails;
        private readonly bool maySendAnonymousComment;
        private readonly string area;

        public CommentPage(List<Dictionary<string, object>> details, string title, int id, bool anonymous, string area, bool closeButtonVisible = true) : base(false, false)
        {
            InitializeComponent();
            // The view model gets the editor-opening and close methods as callbacks, so the
            // layouts reach page logic only through it.
            viewModel = new CommentPageViewModel(OpenSubjectEditor, OpenCommentEditor, ClosePage)
            {
                IsIphoneX = DeviceInfoManager.IsIphoneX(),
                IsTablet = DeviceInfoManager.IsTablet(),
                Title = title,
                Id = id,
                IsCloseButtonVisible = closeButtonVisible
            };
            sourceDetails = details;
            maySendAnonymousComment = anonymous;
            this.area = area;
            // Init has to run after viewModel is assigned, because every layout it creates takes
            // viewModel as its BindingContext.
            Init();
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform == Device.Android)
            {
                // Runs on every appearance, not just the first, and only on Android.
                DependencyService.Get<IDeviceOrientation>().SetDefault();
            }
        }

        private void Init()
        {
            contentLandscape = new CommentLandscape(InitUpload)
            {
                BindingContext = viewModel
            };
            contentPortrait = new CommentPortrait(InitUpload)
            {
                BindingContext = viewModel
            };
            contentPortraitDroid = new CommentPortraitDroid(InitUpload)
            {
                BindingContext = viewModel
            };
            contentLandscapeDroid = new CommentLandscapeDroid(InitUpload)
            {
                BindingContext = viewModel
            };

            HideConnectivityStatusToolbarItem();
            
            // Keyboard tracking is wired only on iOS, so the casts below to the iOS layout types
            // match what UpdateLayout sets there.
            if (Device.RuntimePlatform == Device.iOS)
            {
                keyboardHelper = DependencyService.Get<IKeyboardHelper>();
                keyboardHelper.KeyboardIsHidden += (sender, args) =>
                {
                    // The hide handler posts its change to the main thread, while the show handler
                    // below sets its values directly.
                    Device.BeginInvokeOnMainThread(() => { viewModel.EditorVisibility = false; });
                };
                keyboardHelper.KeyboardIsShown += (sender, args) =>
                {
                    viewModel.EditorVisibility = true;
                    var listViewWidth = viewModel.ScreenWidth;
                    if (!viewModel.IsPortrait)
                    {
                        // In landscape the editor is 10 units narrower than the page width.
                        listViewWidth = listViewWidth - 10;
                    }

                    StackLayout headerContainer;
                    var editorContainer = default(Frame);
                    if (viewModel.IsPortrait)
                    {
                        headerContainer = ((CommentPortrait) Content).HeaderStack;
                        editorContainer = ((CommentPortrait) Content).EditorContainerFrame;
                    }
                    else
                    {
                        headerContainer = ((CommentLandscape) Content).HeaderStack;
                        editorContainer = ((CommentLandscape) Content).EditorContainerFrame;
                    }

                    // The cast goes through object so the handler's args can be read as
                    // KeyboardCoordinatesEventArgs; it throws InvalidCastException if the helper
                    // raises another args type.
                    var keyboardArgs = (KeyboardCoordinatesEventArgs) (object) args;
                    var headerBottomYPos = headerContainer.Y + headerContainer.Height;
                    var keyboardTopYPos = keyboardArgs.Y;
                    // The editor fills the gap between the header's bottom and the keyboard's top,
                    // minus the frame's vertical padding and 8 more. Example: header Y 20 and
                    // height 100 give a bottom of 120; with a keyboard top of 500 and padding of
                    // 20, the height is 500 - 120 - 28 = 352.
                    var editorHeight = keyboardTopYPos - headerBottomYPos - (editorContainer.Padding.VerticalThickness + 8);
                    viewModel.EditorLayoutBounds = new Rectangle(0, 0, listViewWidth, editorHeight);
                    
                    Helper.Logger.WriteLine($"Keyboard is open X{keyboardArgs.X} Y{keyboardArgs.Y} \n "
                                            + $"HeaderStack.Y {headerContainer.Y} \n"
                                            + $"Header Height {headerContainer.Height}\n"
                                            + $"Header Bottom Y {headerBottomYPos}\n"
                                            + $"frameContainer.Padding.VerticalThickness {editorContainer.Padding.VerticalThickness}\n"
                                            + $"headerBottomYPos {headerBottomYPos} \n"
                                            + $"keyboardTopYPos {keyboardTopYPos} \n"
                                            + $"editorHeight {editorHeight} \n");
                };
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            viewModel.ScreenWidth = width;
            // A square size counts as landscape, because only height strictly greater than width
            // is portrait.
            viewModel.IsPortrait = height > width;
            UpdateLayout();

            if (Device.RuntimePlatform == Device.Android)
            {
                if (viewModel.IsPortrait)
                {
                    // Only portrait sets this value, to half the page height minus 5 (800 gives
                    // 395); landscape leaves the last value in place.
                    viewModel.DroidPortraitCommentContainerHeight = Height / 2 - 5;
                }
            }
        }

        private void UpdateLayout()
        {
            // The editor is hidden on every layout switch, so an editor sized for the old
            // orientation is never shown in the new one.
            viewModel.EditorVisibility = false;
            if (viewModel.IsPortrait)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Content = contentPortrait;
                }
                else
                {
                    Content = contentPortraitDroid;
                }
            }
            else
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Content = contentLandscape;
                }
                else
                {
                    Content = contentLandscapeDroid;
                }
            }
        }

        private void OpenSubjectEditor()
        {
            viewModel.EditorPlaceholder = LocalizationPortableLib.Localize.GetString("comment_view_editor_placeholder_subject");

            // A subject equal to the localized placeholder is treated as empty, so the placeholder
            // text never becomes editable content.
            if (!string.IsNullOrWhiteSpace(viewModel.Subject) && !viewModel.Subject.Equals(viewModel.EditorPlaceholder))
            {
                viewModel.EditorText = viewModel.Subject;
            }
            else
            {
                viewModel.EditorText = string.Empty;
            }
            
            // Records which field the editor is currently editing; the two strings differ between
            // OpenSubjectEditor and OpenCommentEditor and are kept exactly as written.
            viewModel.CurrentSource = "souce_subject";
            FocusEditor();
            UpdateBackgroundColor();
        }
        
        /// <summary>
        /// Mirrors OpenSubjectEditor for the comment field, using its own placeholder key and
        /// source string.
        /// </summary>
        private void OpenCommentEditor()
        {
            viewModel.EditorPlaceholder = LocalizationPortableLib.Localize.GetString("comment_view_editor_placeholder_comment");

            if (!string.IsNullOrWhiteSpace(viewModel.Comment) && !viewModel.Comment.Equals(viewModel.EditorPlaceholder))
            {
                viewModel.EditorText = viewModel.Comment;
            }
            else
            {
                viewModel.EditorText = string.Empty;
            }
            
            viewModel.CurrentSource = "source_comment";
            FocusEditor();
            UpdateBackgroundColor();
        }

        /// <summary>
        /// Casts Content to the iOS layout types, so it expects the portrait or landscape iOS
        /// layout to be current.
        /// </summary>
        private void FocusEditor()
        {
            if (viewModel.IsPortrait)
            {
                ((CommentPortrait) Content).CommentEditor.Focus();
                return;
            }
            ((CommentLandscape) Content).CommentEditor.Focus();
        }

        private void UpdateBackgroundColor()
        {
            if (viewModel.IsPortrait)
            {
                ((CommentPortrait) Content).GridRoot.BackgroundColor = Color.FromHex("#AA000000");
                return;
            }
            ((CommentLandscape) Content).GridRoot.BackgroundColor = Color.FromHex("#AA000000");
        }

        /// <summary>
        /// Picks the overlay grid by the same platform and orientation rule that UpdateLayout uses
        /// to choose Content.
        /// </summary>
        private Grid GetGridOverlay()
        {
            if (viewModel.IsPortrait)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    return ((CommentPortrait)Content).GridOverlay;
                }

                return ((CommentPortraitDroid) Content).GridOverlay;
            }
            
            if (Device.RuntimePlatform == Device.iOS)
            {
                return ((CommentLandscape)Content).GridOverlay;
            }

            return ((CommentLandscapeDroid) Content).GridOverlay;
        }
        
        private async Task InitUpload()
        {
            // Validation failures have already shown their alert, so the method simply returns
            // without touching the overlay.
            if (!CheckTextInput())
            {
                return;
            }
            
            var infoOverlayView = new Views.CustomViews.InfoOverlayView();
            infoOverlayView.ViewModel.InfoText = LocalizationPortableLib.Localize.GetString("common_message_please_wait");

            viewModel.IsBusy = true;
            var gridOverlay = GetGridOverlay();
            // Making the overlay hit-testable blocks taps on the form beneath while the upload
            // runs.
            gridOverlay.InputTransparent = false;
            gridOverlay.Children.Add(infoOverlayView);

            try
            {
                bool uploadSuccessful;
                if (maySendAnonymousComment)
                {
                    // Both helpers return false on cancel, true on success, and throw with the
                    // server message on failure.
                    uploadSuccessful = await ShowUploadActionSheet();
                }
                else
                {
                    uploadSuccessful = await ShowUploadDialog();
                }

                if (uploadSuccessful)
                {
                    // The success callback is awaited only once the user dismisses this alert, not
                    // when the upload finishes.
                    DependencyService.Get<Core.IMessageHelper>().DisplayAlert(
                        "Info",
                        LocalizationPortableLib.Localize.GetString("upload_success"),
                        "Ok",
                        null,
                        async (s, pos) =>
                        {
                            await CommentUploadFinishedSuccessfully();
                        });
                }
            }
            catch (Exception e)
            {
                // Failures from the upload helpers arrive here through the exception set on their
                // TaskCompletionSource, and show the response message.
                DependencyService.Get<Core.IMessageHelper>().DisplayAlert(
                    "Upload Error",
                    e.Message,
                    "Ok",
                    null);
            }
            
            viewModel.IsBusy = false;

            // Turning the device while the upload runs swaps Content, so the grid that got the
            // view is kept from the start rather than looked up again. The Contains check keeps
            // Remove from acting on a view that is already gone.
            if (gridOverlay.Children.Contains(infoOverlayView))
            {
                gridOverlay.Children.Remove(infoOverlayView);
            }
            // Transparent again, so the form underneath receives touches once the overlay is
            // empty.
            gridOverlay.InputTransparent = true;
        }

        /// <summary>
        /// Rejects a comment that is blank or equal to the comment placeholder, both with the same
        /// error. It also has a side effect: a blank or placeholder subject is replaced by the
        /// title before the upload.
        /// </summary>
        private bool CheckTextInput()
        {
            if (string.IsNullOrWhiteSpace(viewModel.Comment))
            {                
                DependencyService.Get<IMessageHelper>().DisplayAlert(
                    LocalizationPortableLib.Localize.GetString("Error"),
                    LocalizationPortableLib.Localize.GetString("comment_error_msg_need_to_enter_comment"),
                    "Ok",
                    null);

                return false;
            }
            
            if (viewModel.Comment.Equals(LocalizationPortableLib.Localize.GetString("comment_view_editor_placeholder_comment")))
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(
                    LocalizationPortableLib.Localize.GetString("Error"),
                    LocalizationPortableLib.Localize.GetString("comment_error_msg_need_to_enter_comment"),
                    "Ok",
                    null);

                return false;
            }

            if (string.IsNullOrWhiteSpace(viewModel.Subject))
            {
                viewModel.Subject = viewModel.Title;
            }
            else if (viewModel.Subject.Equals(LocalizationPortableLib.Localize.GetString("comment_view_editor_placeholder_subject")))
            {
                viewModel.Subject = viewModel.Title;
            }

            return true;
        }

        private async Task<bool> ShowUploadActionSheet()
        {
            // The TaskCompletionSource turns the callback-based action sheet into an awaitable
            // result for InitUpload.
            var uploadSucceeded = new TaskCompletionSource<bool>();

            DependencyService.Get<IMessageHelper>().DisplayActionSheet(
                LocalizationPortableLib.Localize.GetString("comment_view_send_comment_dialog_msg"),
                LocalizationPortableLib.Localize.GetString("Cancel"),
                null,
                new[]
                {
                    LocalizationPortableLib.Localize.GetString("comment_view_action_sheet_option_send"),
                    LocalizationPortableLib.Localize.GetString("comment_view_action_sheet_option_send_anonymous")
                },
                async selection =>
                {
                    // Choices are matched by their localized text, so the option labels and these
                    // comparisons must use the same resource keys.
                    if (selection.Equals(LocalizationPortableLib.Localize.GetString("Cancel")))
                    {
                        uploadSucceeded.SetResult(false);
                        return;
                    }

                    // Any selection that is neither Cancel nor the anonymous option uploads with
                    // anonymous set to false.
                    var uploadAnonymous = selection.Equals(LocalizationPortableLib.Localize.GetString("comment_view_action_sheet_option_send_anonymous"));
                    var response = await CommentManager.Instance.UploadComment(GetDataJsonString(uploadAnonymous));
                    if (!response.Success)
                    {
                        uploadSucceeded.SetException(new Exception(response.Message));
                    }
                    else
                    {
                        uploadSucceeded.SetResult(true);
                    }


                    Helper.Logger.WriteLine(selection);
                    // TrySetResult does nothing here, because SetResult or SetException above has
                    // already completed the task.
                    uploadSucceeded.TrySetResult(false);
                });
            return await uploadSucceeded.Task;
        }

        private async Task<bool> ShowUploadDialog()
        {
            var uploadSucceeded = new TaskCompletionSource<bool>();
            
            DependencyService.Get<IMessageHelper>().DisplayAlert(
                LocalizationPortableLib.Localize.GetString("comment_view_send_comment_dialog_title"),
                LocalizationPortableLib.Localize.GetString("comment_view_send_comment_dialog_msg"),
                "Ok",
                LocalizationPortableLib.Localize.GetString("Cancel"),
                async (t, pos) =>
                {
                    // pos is false when the Cancel button was chosen, which resolves to false with
                    // no upload.
                    if (!pos)
                    {
                        uploadSucceeded.SetResult(false);
                        return;
                    }
                    
                    // This path never offers anonymity, so the payload is always built with
                    // anonymous set to false.
                    var response = await CommentManager.Instance.UploadComment(GetDataJsonString(false));
                    if (!response.Success)
                    {
                        uploadSucceeded.SetException(new Exception(response.Message));
                    }
                    else
                    {
                        uploadSucceeded.SetResult(true);
                    }
                });
            return await uploadSucceeded.Task;
        }

        /// <summary>
        /// Wraps the single CommentData in a list, so the JSON is an array with one object, for
        /// example [{"subject":"…","message":"…","anonym":false,"area":"…","details":[…]}].
        /// </summary>
        private string GetDataJsonString(bool anonymous)
        {
            var commentData = new CommentData
            {
                Subject = viewModel.Subject,
                Comment = viewModel.Comment,
                Anonymous = anonymous,
                Area = area,
                Details = sourceDetails
            };

            var allComments = new List<object>
            {
                commentData
            };

            return JsonConvert.SerializeObject(allComments);
        }

        /// <summary>
        /// Closing only proceeds if the user confirms; cancelling the dialog leaves the page open
        /// with its text intact.
        /// </summary>
        private void ClosePage()
        {
            DependencyService.Get<IMessageHelper>().DisplayAlert(
                LocalizationPortableLib.Localize.GetString("common_label_warning"),
                LocalizationPortableLib.Localize.GetString("comment_view_close_dialog_msg"),
                "Ok",
                LocalizationPortableLib.Localize.GetString("Cancel"),
                async (s, pos) =>
                {
                    if (pos)
                    {
                        await ClosedPage();
                    }
                });
        }

        protected override bool OnBackButtonPressed()
        {
            ClosePage();
            // Returning true consumes the back press, so the page never pops itself; leaving
            // happens only through the confirmed ClosedPage callback.
            return true;
        }

        /// <summary>
        /// The upload payload; the JsonProperty names are the wire keys, and Comment is sent as
        /// "message".
        /// </summary>
        public class CommentData
        {
            [JsonProperty("subject")]
            public string Subject { get; set; }

            [JsonProperty("message")]
            public string Comment { get; set; }

            [JsonProperty("anonym")]
            public bool Anonymous { get; set; }
            
            [JsonProperty("area")]
            public string Area { get; set; }
            
            [JsonProperty("details")]
            public IList<Dictionary<string, object>> Details { get; set; }
        }
    }
}
