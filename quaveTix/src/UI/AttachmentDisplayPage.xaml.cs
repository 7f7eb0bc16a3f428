/*
 * Shows a local file or web link in a web view, or downloads a survey PDF by id and shows that.
 * Each constructor builds the view model, hooks the web view's loading events to its busy flag and
 * makes it the binding context. OnAppearing then chooses among three paths: a link, a local file,
 * or a survey download. The shared state is viewModel.FilePath, which comes from the constructor
 * or, for surveys, from the download response. Closing pops the modal or navigation stack and then
 * awaits PagePopListener if one is set.
 */
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager.data.survey;
using quaveTix.Manager.Api.Response;
using quaveTix.UI.ViewModel;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quaveTix.UI
{
    public partial class AttachmentDisplayPage : ContentPage
    {
        /// <summary>
        /// Awaited only after PerformCloseClick has popped this page, not when the page is
        /// dismissed some other way.
        /// </summary>
        public Func<Task> PagePopListener { get; set; }
        /// <summary>
        /// Sent through MessagingCenter, with this page as sender, each time LoadFileInWebView
        /// hands a local file to the web view.
        /// </summary>
        public const string FILE_OPENED_IN_IOS_WEB_VIEW = "fileOpened";

        readonly AttachmentDisplayViewViewModel viewModel;
        /// <summary>
        /// Set only by the survey constructor. When true, OnAppearing downloads surveyId instead of
        /// using a path given up front.
        /// </summary>
        readonly bool isSurveyPdf;
        readonly int surveyId;

        public AttachmentDisplayPage(string path, bool isLink)
        {
            InitializeComponent();
            viewModel = new AttachmentDisplayViewViewModel()
            {
                FilePath = path,
                IsLink = isLink,
                IsBusy = false,
            };
            InitLoadingCallbacks();
            BindingContext = viewModel;
        }

        public AttachmentDisplayPage(string path, bool isLink, bool showCloseButton, Func<Task> performClose)
        {
            InitializeComponent();
            // A null performClose falls back to this page's own PerformCloseClick, so the close
            // action is never null.
            viewModel = new AttachmentDisplayViewViewModel(performClose ?? PerformCloseClick, false)
            {
                FilePath = path,
                IsLink = isLink,
                ShowCloseButton = showCloseButton,
                IsBusy = false,
            };
            InitLoadingCallbacks();
            BindingContext = viewModel;
        }

        public AttachmentDisplayPage(int surveyId, bool isModalPage = true)
        {
            InitializeComponent();
            // Only the survey constructor keeps iOS content inside the safe area.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            isSurveyPdf = true;
            this.surveyId = surveyId;
            viewModel = new AttachmentDisplayViewViewModel(PerformCloseClick, isModalPage)
            {
                FilePath = string.Empty,
                IsLink = false,
                ShowCloseButton = isModalPage,
                ShowShareButton = isModalPage,
                WebViewMargin = isModalPage ? new Thickness(0, 30, 0, 0) : new Thickness(0),
                IsBusy = false,
            };

            // A pushed survey page hides the view model's close and share buttons, so sharing
            // moves to a toolbar item.
            if (!isModalPage)
            {
                var shareItem = new ToolbarItem
                {
                    IconImageSource = Device.RuntimePlatform == Device.iOS ? ImageSource.FromFile("outline_ios_share_white_24pt") : ImageSource.FromFile("outline_share_white_24"),
                };
                shareItem.Clicked += (sender, args) =>
                {
                    // FilePath is read when the item is tapped, so it shares whatever path the
                    // download in OnAppearing has stored by then.
                    Xamarin.Essentials.Share.RequestAsync(new ShareFileRequest
                    {
                        Title = "Survey",
                        File = new ShareFile(viewModel.FilePath)
                    });
                };

                ToolbarItems.Add(shareItem);
            }

            InitLoadingCallbacks();
            BindingContext = viewModel;
        }

        /// <summary>
        /// Must run after InitializeComponent, because AttachmentWebView is created there.
        /// </summary>
        private void InitLoadingCallbacks()
        {
            AttachmentWebView.ErrorOccured += WebViewErrorReceived;
            AttachmentWebView.StartedLoading += WebViewStartedLoading;
            AttachmentWebView.FinishedLoading += WebViewFinishedLoading;
        }

        private async Task PerformCloseClick()
        {
            // Pops the modal stack only when this page is its top entry. Otherwise it assumes the
            // page was pushed and pops the navigation stack.
            if (Navigation.ModalStack != null && Navigation.ModalStack.LastOrDefault() == this)
            {
                await Navigation.PopModalAsync();
            }
            else
            {
                await Navigation.PopAsync();
            }

            if (PagePopListener != null)
            {
                await PagePopListener.Invoke();
            }
        }

        /// <summary>
        /// Runs on every appearance, so returning to the page loads the link or file, or downloads
        /// the survey, again.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (viewModel.IsLink)
            {
                LoadLinkInWebView();
            }
            else
            {
                if (isSurveyPdf)
                {
                    // The busy flag covers the download and is cleared before the result is
                    // checked, whether or not the download succeeded.
                    viewModel.IsBusy = true;
                    SamResponse response = await SurveyManagementManager.Instance.DownloadPdf(surveyId);
                    viewModel.IsBusy = false;
                    if (response.Success)
                    {
                        viewModel.FilePath = response.FilePath;
                        // Only iOS loads the downloaded file into the web view here. On other
                        // platforms only FilePath is updated.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            LoadFileInWebView();
                        }
                    }
                    else
                    {
                        // When the alert's callback runs, it closes the page only if the modal
                        // stack has at least one entry.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            IMessageHelper helper = DependencyService.Get<IMessageHelper>();
                            helper.DisplayAlert(Localize.GetString("Error"), response.Message, "Ok", null, async (arg1, arg2) =>
                            {
                                if (Navigation.ModalStack != null && Navigation.ModalStack.Count > 0)
                                {
                                    await MainThread.InvokeOnMainThreadAsync(async () =>
                                    {
                                        await PerformCloseClick();
                                    });
                                }
                            });
                        });
                    }
                }
                else
                {
                    LoadFileInWebView();
                }
            }
        }

        void WebViewStartedLoading()
        {
            viewModel.IsBusy = true;
        }

        void WebViewFinishedLoading()
        {
            viewModel.IsBusy = false;
        }

        void WebViewErrorReceived(string error)
        {
            // Clears the spinner before the alert so a failed load does not leave the page looking
            // busy.
            viewModel.IsBusy = false;
            IMessageHelper helper = DependencyService.Get<IMessageHelper>();
            helper.DisplayAlert(Localize.GetString("Error"), error, "Ok");
        }

        void LoadFileInWebView()
        {
            // Loads only when the path is non-blank and the file exists on disk. Otherwise nothing
            // happens and no alert is shown.
            if (AttachmentWebView != null && !string.IsNullOrWhiteSpace(viewModel.FilePath) && new System.IO.FileInfo(viewModel.FilePath).Exists)
            {
                AttachmentWebView.Uri = viewModel.FilePath;
                MessagingCenter.Send(this, FILE_OPENED_IN_IOS_WEB_VIEW);
            }
        }

        void LoadLinkInWebView()
        {
            if (!string.IsNullOrWhiteSpace(viewModel.FilePath))
            {
                if (viewModel.FilePath.StartsWith("http://"))
                {
                    DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("terminal_mode_gbu_attachments_insecure_http_title"), Localize.GetString("terminal_mode_gbu_attachments_insecure_http_msg"), "Ok");
                }
                else
                {
                    AttachmentWebView.Uri = viewModel.FilePath;
                }
            }
            else
            {
                // A blank link shows the invalid-link alert, with the blank path itself as its
                // message.
                DependencyService.Get<IMessageHelper>().DisplayAlert(Localize.GetString("terminal_mode_gbu_attachments_invalid_link_title"), viewModel.FilePath, "Ok");
            }

        }
    }
}
