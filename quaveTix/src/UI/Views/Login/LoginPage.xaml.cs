/*
 * Drives the login screen: it validates a server URL, then signs the user in through one of three
 * paths, each of which shows a modal AuthPage. The three paths are a stored token, a scanned QR
 * code, or a typed username and password. The URL check result comes back through the view model's
 * UrlCheckDone event and decides whether the login button is shown. Each AuthPage gets
 * OnAuthenticationComplete and OnDownloadComplete as callbacks. Success replaces the application's
 * main page; failure clears the login flag and pops the modal. The view model, the pending QR code
 * and the loginExecuted flag are shared across these handlers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Helper;
using quaveTix.Manager;
using quaveTix.Manager.Api;
using quaveTix.Manager.Api.OfflineData;
using quaveTix.Manager.data;
using quaveTix.UI.Helper;
using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Views.Login.PrivacyProtection;
using quaveTix.UI.Views.Password;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Login {

    public partial class LoginPage : SEContentPage {

        /// <summary>
        /// Left and right margin for iPhone X devices in landscape; portrait uses no margin.
        /// </summary>
        private const double MARGIN_IPHONE_X = 30;

        private readonly InfoOverlayView infoOverlayView;
        private readonly ViewModel.Login.LoginViewModel viewModel;
        /// <summary>
        /// Called after a successful download, once the main page has been replaced; may be null.
        /// </summary>
        private readonly Action handleUnregisterMdmCheckedEvent;

        /// <summary>
        /// Pending QR login. QRCodeLogin sets it to null whether or not authentication starts, so a
        /// scanned code is handled only once.
        /// </summary>
        private QRCodeLogin qrCodeLogin;
        /// <summary>
        /// Becomes true after the first OnAppearing. Later appearances, such as returning from a
        /// popped modal, then skip the automatic token and QR logins, but they still re-check a
        /// saved URL.
        /// </summary>
        private bool loginExecuted;

        public LoginPage(Action unregisterMdmCheckedEvent, QRCodeLogin qrCodeLogin = null) : base(true, true) {

            InitializeComponent();

            this.handleUnregisterMdmCheckedEvent = unregisterMdmCheckedEvent;

            HideConnectivityStatusToolbarItem();

            this.viewModel = new ViewModel.Login.LoginViewModel();
            BindingContext = viewModel;
            Title = viewModel.LabelTitle;
            this.qrCodeLogin = qrCodeLogin;
            this.infoOverlayView = new InfoOverlayView();
            // OnUrlCheckCompleted receives the result of every CheckUrl call and is what shows or
            // hides the login button.
            this.viewModel.UrlValidator.UrlCheckDone += this.OnUrlCheckCompleted;

            // A fixed URL gets a transparent border, so the field does not look editable.
            this.frmUrl.BorderColor = this.viewModel.IsFixedUrlEnabled ? Color.Transparent : Color.Black;
        }

        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);

            if (DeviceInfoManager.IsIphoneX()) {
                // iPhone X starting from iOS 12 has a border radius among the top corners of the screen
                // don't show UI elements in the corners, instead leave a margin at the left and right
                this.gridRoot.Margin = (width > height) ? new Thickness(MARGIN_IPHONE_X, 0, MARGIN_IPHONE_X, 0) : new Thickness(0);
            }

            //
            // Dynamically adjust grid with row/col definitions within the context of the screen orientation.
            //
            this.gridSammy.ColumnDefinitions.Clear();
            // Portrait uses one column at 100*. Landscape uses two 50* columns: for example, width
            // 800 and height 400 gives two columns of about 400 each.
            if (height > width) {
                // Portrait
                ColumnDefinition colDef1 = new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Star) };
                this.gridSammy.ColumnDefinitions.Add(colDef1);
            } else {
                // Landscape
                ColumnDefinition colDef2 = new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Star) };
                this.gridSammy.ColumnDefinitions.Add(colDef2);
                this.gridSammy.ColumnDefinitions.Add(colDef2);
            }
        }

        protected override void OnAppearing() {
            base.OnAppearing();

            // Subscribed here and removed in OnDisappearing, so connectivity changes only update
            // the page while it is shown.
            Connectivity.ConnectivityChanged += OnConnectivityChanged;

            // Checked in priority order: a stored session first, then a pending QR code, then a
            // saved URL to re-check, and otherwise focus on the empty URL entry.
            if (viewModel.IsLoggedIn()) {
                if (!loginExecuted) {
                    Login(autoLogin: true);
                }
            } else if (this.qrCodeLogin != null) {
                if (!loginExecuted) {
                    QRCodeLogin();
                }
            } else if (!string.IsNullOrEmpty(viewModel.Url)) {
                // Re-checks a saved URL as if the button were tapped; sender and arguments are
                // unused.
                OnUrlButtonTapped(null, null);
            } else {
                entryUrl.Focus();
            }

            loginExecuted = true;
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();

            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        }

        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs eventArgs) {
            // Login stays visible only with internet access and a URL already found valid. Losing
            // the connection hides it, and regaining it restores it without a new check.
            viewModel.IsLoginVisible = eventArgs.NetworkAccess == NetworkAccess.Internet && viewModel.IsUrlValid;
        }

        /// <summary>
        /// Key means the URL is valid; Value only matters when Key is true and then controls the
        /// privacy button. The updates are posted to the main thread because they change bound
        /// properties and focus.
        /// </summary>
        private void OnUrlCheckCompleted(System.Collections.Generic.KeyValuePair<bool, bool> urlKvp, string message) {
            Device.BeginInvokeOnMainThread(() => {
                // Visibility also requires internet access at this moment; OnConnectivityChanged
                // then keeps it in step.
                viewModel.IsLoginVisible = urlKvp.Key && Connectivity.NetworkAccess == NetworkAccess.Internet;
                viewModel.IsUrlValid = urlKvp.Key;
                viewModel.IsPrivacyButtonVisible = urlKvp.Key && urlKvp.Value;
                if (viewModel.IsUrlValid) {
                    // Refreshes these labels' bindings once the URL is valid, and moves focus on
                    // to the username.
                    viewModel.RaisePropertyChanged("LabelLogin");
                    viewModel.RaisePropertyChanged("LabelPrivacy");
                    viewModel.RaisePropertyChanged("LabelUsernamePlaceholder");
                    viewModel.RaisePropertyChanged("LabelPasswordPlaceholder");
                    entryUsername.Focus();
                } else {
                    entryUrl.Focus();
                }
            });
        }

        private void OnUrlButtonTapped(object sender, EventArgs eventArgs) {
            MainThread.InvokeOnMainThreadAsync(async () => {
                // Hides login until OnUrlCheckCompleted reports the result of the new check.
                viewModel.IsLoginVisible = false;

                await Task.Delay(100);
                await viewModel.UrlValidator.CheckUrl(viewModel.Url);
            });
        }

        private void OnUrlChanged(object sender, TextChangedEventArgs eventArgs) {
            // Any edit to the URL hides login until the URL is checked again with the button.
            viewModel.IsLoginVisible = false;
        }

        private void OnLoginButtonTapped(object sender, EventArgs eventArgs) {
            Login();
        }

        private void OnPrivacyButtonTapped(object sender, EventArgs eventArgs) {
            MainThread.InvokeOnMainThreadAsync(async () => {
                await Navigation.PushAsync(new PrivacyProtectionPage());
            });
        }

        private void OnUsernameCompleted(object sender, EventArgs eventArgs) {
            entryUsername.Unfocus();
            entryPassword.Focus();
        }

        private void OnPasswordCompleted(object sender, EventArgs eventArgs) {
            // Finishing the password entry submits directly, the same as tapping the login button.
            entryPassword.Unfocus();
            Login();
        }

        private void OnShowHidePassword(object sender, EventArgs eventArgs) {
            viewModel.IsPasswordVisible = !viewModel.IsPasswordVisible;
        }

        /// <summary>
        /// Both branches do nothing if their input is incomplete. Automatic login needs a stored
        /// URL and token. Manual login needs the mandatory fields and a URL, username and password
        /// that are not blank, and the converted URL must not be blank or INVALID_URL.
        /// </summary>
        private void Login(bool autoLogin = false) {
            MainThread.InvokeOnMainThreadAsync(async () => {
                if (autoLogin) {
                    MUser user = new MUser {
                        Url = ApplicationPropertyManager.Instance.GetPropertyValueString("AP_Url"),
                        LoginName = ApplicationPropertyManager.Instance.GetPropertyValueString("AP_Username"),
                        Token = ApplicationPropertyManager.Instance.GetPropertyValueString("AP_Token")
                    };

                    if (!string.IsNullOrWhiteSpace(user.Url) && !string.IsNullOrWhiteSpace(user.Token)) {
                        AuthPage authPage = new AuthPage(OnAuthenticationComplete, OnDownloadComplete);
                        // The token login pushes its modal without animation. The modal is pushed
                        // before authentication starts so it is on the stack when the callbacks
                        // look for it or pop it.
                        await Navigation.PushModalAsync(authPage, false);
                        authPage.AuthenticateByUser(user);
                    }
                } else if (AreMandatoryFieldsValid() && !string.IsNullOrWhiteSpace(viewModel.Url) && !string.IsNullOrWhiteSpace(viewModel.Username) && !string.IsNullOrWhiteSpace(viewModel.Password)) {
                    // Authentication gets the converted URL, not the raw entry text.
                    string convertedUrl = DataConverter.ConvertUrl(viewModel.Url);
                    if (!string.IsNullOrWhiteSpace(convertedUrl) && !convertedUrl.Equals(DataConverter.INVALID_URL)) {
                        AuthPage authPage = new AuthPage(OnAuthenticationComplete, OnDownloadComplete);
                        await Navigation.PushModalAsync(authPage);
                        authPage.AuthenticateByLogin(convertedUrl, viewModel.Username, viewModel.Password);
                    }
                }
            });
        }

        private void QRCodeLogin() {
            MainThread.InvokeOnMainThreadAsync(async () => {
                string fixedUrl = DataConverter.ConvertUrl(ApplicationPropertyManager.Instance.GetPropertyValueString("AP_FixedUrl"));
                string qRCodeUrl = DataConverter.ConvertUrl(this.qrCodeLogin.Url);

                bool showQRCodeAlert = true;
                // With a fixed URL active, the scanned URL must match it after both are converted.
                // If not, an error alert shows both values and authentication is skipped. For
                // example, fixed "a" and scanned "b" give "message (Url: b, Fixed URL: a)".
                if (viewModel.IsFixedUrlEnabled && fixedUrl != qRCodeUrl) {
                    // Fixed url on but scanned different url
                    string text = string.Format("{0} ({1}: {2}, {3}: {4})", this.viewModel.MessageInvalidQRCodeFixedUrl, this.viewModel.LabelUrl, qRCodeUrl, this.viewModel.LabelFixedUrl, fixedUrl);
                    DependencyService.Get<IMessageHelper>().DisplayAlert(this.viewModel.LabelError, text, this.viewModel.LabelOk, string.Empty);
                    showQRCodeAlert = false;
                }

                if (showQRCodeAlert) {
                    AuthPage authPage = new AuthPage(OnAuthenticationComplete, OnDownloadComplete);
                    await Navigation.PushModalAsync(authPage);
                    authPage.AuthenticateByQRCode(this.qrCodeLogin);
                }

                // Cleared on both branches, so the same code is never processed twice.
                this.qrCodeLogin = null;
           });
        }

        /// <summary>
        /// On success the main page is replaced, so this page and its modals are dropped: a
        /// terminal place selection page if terminal mode is on, otherwise a flyout with the menu
        /// and module page. On failure the logged-in flag, user data and password are cleared and
        /// the modal AuthPage is popped.
        /// </summary>
        private void OnDownloadComplete(bool successful) {
            MainThread.InvokeOnMainThreadAsync(async () => {
                if (successful) {
                    // set main page depending on TermalMode
                    bool isTerminalModeActive = ApplicationPropertyManager.Instance.IsPropertyValueTrue(APPLICATION_PROPERTY_KEY.AP_TerminalModeEnabled, false);
                    try {

                        if (isTerminalModeActive) {
                            Application.Current.MainPage = new NavigationPage(new UI.Views.TerminalMode.TerminalPlaceSelectionPage());
                        } else {
                            Application.Current.MainPage = new FlyoutPage() {
                                Flyout = new UI.Views.Menu.MainMenu(),
                                FlyoutLayoutBehavior = FlyoutLayoutBehavior.Default,
                                Detail = new NavigationPage(new ModulePage()) {
                                    BarBackgroundColor = Colors.SAM_CDC,
                                    BarTextColor = Color.White
                                }
                            };
                        }

                        // Runs only if the main page was replaced without an exception; an
                        // exception skips it and is only logged.
                        this.handleUnregisterMdmCheckedEvent?.Invoke();

                    } catch (System.Exception ex) {
                        // The error is only logged; the user stays on the current page.
                        Logger.WriteLine(ex.Message);
                    }
                } else {
                    ApplicationPropertyManager.Instance.RemoveProperty(APPLICATION_PROPERTY_KEY.AP_LoggedIn);
                    SAM.ClearUserData();
                    viewModel.Password = string.Empty;
                    try {
                        // Popping can throw if no modal is on the stack; the error is only logged.
                        await Navigation.PopModalAsync();
                    } catch (System.Exception ex) {
                        Logger.WriteLine(ex.Message);
                    }
                }
            });
        }

        /// <summary>
        /// After a successful login that requires a new password, the AuthPage is popped and the
        /// password change page is pushed. When that page disappears after a successful change, a
        /// new AuthPage is pushed before OnLoginSuccess runs, so OnLoginSuccess finds it first on
        /// the modal stack. If the change was not successful, nothing further happens.
        /// </summary>
        private void OnAuthenticationComplete(bool successfulAuthenticated, string errorMessage) {
            MainThread.InvokeOnMainThreadAsync(async () => {
                if (successfulAuthenticated == true) {
                    RUser user = new UserManager().GetUser();
                    if ((user != null) && (user.ChangePassword)) {
                        // new passw. is required
                        await Navigation.PopModalAsync();
                        PasswordChangePage passwordChangePage = new PasswordChangePage();
                        passwordChangePage.Disappearing += async (sender, eventArgs) => {
                            if (PasswordChangePage.WasPasswordChangeSuccessful) {
                                // go ahead
                                AuthPage authPage = new AuthPage(OnAuthenticationComplete, OnDownloadComplete);
                                await Navigation.PushModalAsync(authPage);
                                await OnLoginSuccess();
                            }
                        };
                        await Navigation.PushAsync(passwordChangePage);
                        // Clears the old password once the password change page has been pushed.
                        viewModel.Password = string.Empty;
                    } else {
                        await OnLoginSuccess();
                    }
                } else {
                    OnLoginFailed(errorMessage);
                }
            });
        }

        /// <summary>
        /// The login data is stored before any download is decided. If CheckLastDownloadTime
        /// returns true, the first modal page must be an AuthPage to run the download; otherwise
        /// the attempt is treated as a failed download. A false result counts as a completed
        /// download. The timeout check starts in every case once these steps return.
        /// </summary>
        private async Task OnLoginSuccess() {
            viewModel.StoreLoginData();

            if (OfflineDataDownloadManager.Instance.CheckLastDownloadTime()) {
                Page page = Navigation.ModalStack.FirstOrDefault();
                if (page is AuthPage authPage) {
                    await authPage.CheckQueueItems(async () => {
                        // ConfigureAwait(false) lets the code after the download continue off the
                        // main thread; the download completion callback posts its UI work back to
                        // the main thread.
                        await authPage.StartDownload().ConfigureAwait(false);
                    });
                } else {
                    OnDownloadComplete(false);
                }

            } else {
                OnDownloadComplete(true);
            }

            // Starts the session timeout check after the login has been handed on.
            SAM.StartTimeoutCheckIfRequired();
        }

        /// <summary>
        /// For a TrustFailure the modal is left on the stack and no alert is shown here. For other
        /// errors, an alert is shown first and the modal is popped when it is dismissed. With no
        /// message, the modal is popped at once.
        /// </summary>
        private void OnLoginFailed(string errorMessage) {
            ApplicationPropertyManager.Instance.RemoveProperty(APPLICATION_PROPERTY_KEY.AP_LoggedIn);
            if (errorMessage != LoginManager.AuthStatus.TrustFailure.ToString()) {
                if (!string.IsNullOrWhiteSpace(errorMessage)) {
                    DependencyService.Get<IMessageHelper>().DisplayAlert(this.viewModel.LabelError, errorMessage, this.viewModel.LabelOk, null, (selection) => {
                        MainThread.InvokeOnMainThreadAsync(async () => {
                            await Navigation.PopModalAsync();
                        });
                    });
                } else {
                    MainThread.InvokeOnMainThreadAsync(async () => {
                        await Navigation.PopModalAsync();
                    });
                }
            }
        }

        /// <summary>
        /// The Contains check keeps one overlay instance from being added twice. The 100 ms delay
        /// follows only an actual add.
        /// </summary>
        private async Task AddLoadingView(string infoText) {
            if (!gridOverlay.Children.Contains(this.infoOverlayView)) {
                // The text is set only when the overlay is added; a call while it is already shown
                // leaves its text unchanged.
                this.infoOverlayView.ViewModel.InfoText = infoText;
                gridOverlay.Children.Add(this.infoOverlayView);
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Does nothing if the overlay is not shown; the 100 ms delay follows only an actual
        /// removal.
        /// </summary>
        private async Task RemoveLoadingView() {
            if (gridOverlay.Children.Contains(this.infoOverlayView)) {
                gridOverlay.Children.Remove(this.infoOverlayView);
                await Task.Delay(100);
            }
        }

        #region reset password

        /// <summary>
        /// Ignored while the view model is busy, and when the mandatory fields are not valid. On
        /// success the dialog closes and its input is cleared when the alert is dismissed. On
        /// failure the dialog stays open with its input kept.
        /// </summary>
        private void OnResetPassword(object sender, EventArgs eventArgs) {
            if (this.viewModel.IsBusy) {
                return;
            }

            if (AreMandatoryFieldsValid()) {
                MainThread.InvokeOnMainThreadAsync(async () => {
                    await AddLoadingView(this.viewModel.LabelPleaseWait);

                    var response = await this.viewModel.ResetPassword();
                    // The overlay is removed before either alert appears.
                    await RemoveLoadingView();
                    if (response.Success) {
                        DependencyService.Get<IMessageHelper>().DisplayAlert(this.viewModel.LabelSuccess, this.viewModel.LabelPasswordResetSuccess, this.viewModel.LabelOk, null, (isOk) => {
                            this.viewModel.IsResetPasswordDialogVisible = false;
                            this.viewModel.ResetPasswordEmailOrLogin = string.Empty;
                        });
                    } else {
                        DependencyService.Get<IMessageHelper>().DisplayAlert(this.viewModel.LabelError, this.viewModel.LabelPasswordResetError, this.viewModel.LabelOk);
                    }
                });
            }
        }

        private void OnShowResetPasswordDialog(object sender, EventArgs eventArgs) {
            this.viewModel.IsResetPasswordDialogVisible = true;
        }

        private void OnCloseResetPasswordDialog(object sender, EventArgs eventArgs) {
            this.viewModel.IsResetPasswordDialogVisible = false;
        }

        #endregion
    }
}
