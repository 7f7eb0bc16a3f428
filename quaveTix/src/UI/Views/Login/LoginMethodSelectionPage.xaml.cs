/*
 * Code-behind for the start page, which offers three choices: log in directly, log in by scanning
 * a QR code, or open a settings overlay for a fixed URL, a timeout and a PIN. When the page
 * appears, a logged-in user is sent on to LoginPage unless an enabled timeout has fired. Otherwise
 * the page loads the settings and checks the stored URL in the background. Storing settings runs
 * OnStoreSettings, which the view model calls back into. If a fixed URL is set, that URL is
 * checked first, and the result reaches OnUrlCheckCompleted, which then runs CheckSettings and
 * StoreSettings. The preventSettingsCheck flag and viewModel.IsBusy are shared across these
 * handlers to control re-validation and to block repeated taps.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Interfaces;
using quaveTix.Manager;
using quaveTix.Manager.Api.Helper;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Manager.data;
using quaveTix.UI.Helper;
using quaveTix.UI.ViewModel.Login;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quaveTix.UI.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginMethodSelectionPage : ContentPage
    {
        /// <summary>
        /// Margin applied around gridRoot on iPhone X devices only (see OnSizeAllocated).
        /// </summary>
        const double MARGIN_IPHONEX = 30;

        readonly LoginMethodSelectionViewModel viewModel;
        /// <summary>
        /// Holds the last decoded login QR code; set in ScanQRCode, read by HandleQRLogin and
        /// passed on to LoginPage.
        /// </summary>
        QRCodeLogin qrCodeLogin;

        /// <summary>
        /// Set just before the startup URL check in OnAppearing so that OnUrlCheckCompleted skips
        /// CheckSettings for that result; it is reset to false after every completed check.
        /// </summary>
        private bool preventSettingsCheck;
        /// <summary>
        /// One-shot flag from the constructor: consumed on the first logged-out OnAppearing, then
        /// set to false so later appearances don't clear data again.
        /// </summary>
        private bool clearUserData;

        public LoginMethodSelectionPage(bool clearUserData = false)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            // The view model calls OnStoreSettings when the user stores settings, so validation
            // and the URL check run on this page.
            viewModel = new LoginMethodSelectionViewModel(OnStoreSettings)
            {
                IsSettingsOverlayVisible = false
            };

            BindingContext = viewModel;

            // The handler is removed through UnregisterMdmEventListener, which is handed as a
            // callback to each LoginPage created here.
            DependencyService.Get<IMdmSettingsManager>().MdmSettingsChecked += OnCheckedSettings;

            // Stays true until the first OnAppearing finishes, so Settings and Login taps are
            // ignored until then.
            viewModel.IsBusy = true;

            // Results of both the startup URL check and the fixed-URL check triggered by storing
            // settings arrive in OnUrlCheckCompleted.
            viewModel.UrlValidator.UrlCheckDone += OnUrlCheckCompleted;

            this.clearUserData = clearUserData;

            slTerminalMode.IsVisible = true;
        }

        /// <summary>
        /// May fire more than once; each time it reloads the settings into the view model.
        /// </summary>
        private void OnCheckedSettings(object sender, EventArgs arg)
        {
            // As soon as we could determine whether we have MDM settings,
            // we can load the settings, no matter if the user was logged in or not

            viewModel.LoadSettings();
        }

        /// <summary>
        /// Passed to LoginPage as a callback so that page can detach this page's MDM handler.
        /// </summary>
        private void UnregisterMdmEventListener()
        {
            DependencyService.Get<IMdmSettingsManager>().MdmSettingsChecked -= OnCheckedSettings;
        }

        /// <summary>
        /// Check app settings during login page display process
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The build number label is refreshed only when SaveDeviceInfo returns true.
            if (DeviceInfoManager.SaveDeviceInfo())
            {
                UpdateLoginPageBuildNumber();
            }

            if (ApplicationPropertyManager.Instance.IsPropertyValueTrue("AP_LoggedIn", false))
            {
                // User is logged in, navigate to login page directy
                // If timeout is enabled, check it

                bool timeoutEnabled = ApplicationPropertyManager.Instance.IsPropertyValueTrue("AP_TimeoutEnabled", false);
                // Stays false when the timeout is disabled, so a logged-in user always goes on to
                // LoginPage in that case.
                bool timeoutTriggered = false;

                if (timeoutEnabled)
                {
                    // Only check timeout if it's enabled. If it's not check, SAM.CheckTimeout() will return true
                    // and no one wants to have a logout due to an unchecked timeout.
                    timeoutTriggered = SAM.CheckTimeout(false);
                }

                // Only navigate to the login page if the timeout was not triggered
                if (!timeoutTriggered)
                {
#pragma warning disable 4014
                    // Fire-and-forget push without animation; the rest of OnAppearing, including
                    // clearing IsBusy, runs without waiting for it.
                    MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        // If there's no timeout / the timeout was not triggered, open the login page
                        await Navigation.PushAsync(new LoginPage(() => UnregisterMdmEventListener()), false);
                    });
#pragma warning restore 4014
                }
                else
                {
                    // An expired timeout clears the user data and leaves the user on this page.
                    SAM.ClearUserData();
                }
            }
            else
            {
                // Decides whether the background URL check runs; it is turned off right after user
                // data has been cleared.
                bool loadSettingsInTask = true;

                if (clearUserData)
                {
                    SAM.ClearUserData();
                    clearUserData = false;
                    loadSettingsInTask = false;
                }

                // Settings are loaded synchronously here, so the URL properties read below reflect
                // the stored values.
                viewModel.LoadSettings();

                bool fixedUrlEnabled = ApplicationPropertyManager.Instance.IsPropertyValueTrue("AP_FixedUrlEnabled", false);

                // For example, with AP_FixedUrlEnabled true the URL comes from AP_FixedUrl;
                // otherwise it comes from AP_Url.
                string url = ApplicationPropertyManager.Instance.GetPropertyValueString(fixedUrlEnabled
                    ? "AP_FixedUrl"
                    : "AP_Url");

                if (!string.IsNullOrWhiteSpace(url) && loadSettingsInTask)
                {
#pragma warning disable 4014
                    MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        // Without internet access no check runs, and preventSettingsCheck keeps
                        // its current value.
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            // Make sure, the settings aren't loaded again after urlvalidation due
                            // to the fact that the user can't access the settings without being
                            // connected.
                            preventSettingsCheck = true;

                            await viewModel.UrlValidator.CheckUrl(url);
                        }
                    });
#pragma warning restore 4014
                }
            }

            // Unfocus all entry fields
            entryFixedUrl.Unfocus();
            entryTimeout.Unfocus();
            entryPin.Unfocus();

            // Unfocus page
            Unfocus();

            // Runs before the scheduled navigation or URL check completes, because those are not
            // awaited.
            viewModel.IsBusy = false;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Equal width and height count as portrait.
            bool landscape = width > height;

            if (DeviceInfoManager.IsIphoneX())
            {
                // In landscape, 30 is added on the left and right; in portrait, 30 is added on top
                // only.
                gridRoot.Margin = landscape ? new Thickness(MARGIN_IPHONEX, 0, MARGIN_IPHONEX, 0) : new Thickness(0, MARGIN_IPHONEX, 0, 0);
            }
        }

        /// <summary>
        /// Updates the login page build number.
        /// </summary>
        private void UpdateLoginPageBuildNumber()
        {
            string appBuildNumber = new DeviceInfoManager().GetVersionAndBuildNumber();

            if (!string.IsNullOrWhiteSpace(appBuildNumber))
            {
                viewModel.AppBuildNumber = "Version " + appBuildNumber;
            }
            else
            {
                // An empty or whitespace result shows "Version ?" instead of a blank label.
                viewModel.AppBuildNumber = "Version ?";
            }
        }

        private void OnQrCodeTapped(object sender, EventArgs eventArgs)
        {
#pragma warning disable 4014
            // IsBusy is set here but not checked first.
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Set busy flag to prevent multi taps
                viewModel.IsBusy = true;

                // Sleep in order to give animation thread a chance to work...
                await Task.Delay(100);

                // HandleQRLogin also sets IsBusy to false when it finishes; this line covers the
                // paths that return before reaching it.
                await ScanQRCode();

                viewModel.IsBusy = false;
            });
#pragma warning restore 4014
        }

        private void OnLoginTapped(object sender, EventArgs eventArgs)
        {
#pragma warning disable 4014
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (viewModel.IsBusy)
                {
                    return;
                }

                // Set busy flag to prevent multi taps
                viewModel.IsBusy = true;
                await Task.Delay(100);

                // Pushed with animation, unlike the automatic navigation in OnAppearing.
                await Navigation.PushAsync(new LoginPage(() => UnregisterMdmEventListener()));
            });
#pragma warning restore 4014
        }

        private async Task ScanQRCode()
        {
            // Only NetworkAccess.None is rejected; any other access level goes on to scanning.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, viewModel.MessageNoInternetConnection, viewModel.LabelOk, string.Empty);

                return;
            }

            QRCodeScanResult qrCodeScanResult = await QRCodeManager.ScanQrCode(Navigation);

            // A null result or a user cancel returns silently, with no alert.
            if (qrCodeScanResult != null && !qrCodeScanResult.WasCanceledByUser)
            {
                try
                {
                    // If the scan has no Result, null is passed to HandleLoginQRCode.
                    qrCodeLogin = QRCodeManager.Instance.HandleLoginQRCode(qrCodeScanResult.Result?.Text);

                    if (qrCodeLogin == null)
                    {
                        DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, viewModel.MessageInvalidQRCode, viewModel.LabelOk, string.Empty);
                        return;
                    }

                    await HandleQRLogin();
                }
                catch (Exception exc)
                {
                    Helper.Logger.WriteLine(exc.Message);

                    // Pops one modal page, if any is on the modal stack, before the error alert is
                    // shown.
                    if (Navigation?.ModalStack?.Count > 0)
                    {
                        await Navigation.PopModalAsync();
                    }

                    DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, exc.Message, viewModel.LabelOk, string.Empty);
                }
            }
        }

        /// <summary>
        /// Passes itself as the retry callback to HandleUrlValidation, so it can run again with no
        /// arguments; this is why the QR data lives in the qrCodeLogin field.
        /// </summary>
        private async Task HandleQRLogin()
        {
            // Set busy flag to prevent multi taps
            viewModel.IsBusy = true;
            await Task.Delay(100);

            if (qrCodeLogin != null && !string.IsNullOrWhiteSpace(qrCodeLogin.Url))
            {
                try
                {
                    // The QR URL is converted before validation, and the converted value is what
                    // gets authenticated.
                    string url = DataConverter.ConvertUrl(qrCodeLogin.Url);

                    SamResponse response = await RequestFactory.Create(RequestType.Authenticate).HandleUrlValidation(HandleQRLogin, url);

                    if (response.Success)
                    {
                        // Reset sending login should we cancel UrlValidation
                        ServerCertificateValidationHelper.Instance.RetryLogin = null;

                        // LoginPage receives the QR login data together with the unregister
                        // callback.
                        await Navigation.PushAsync(new LoginPage(() => UnregisterMdmEventListener(), qrCodeLogin));
                    }
                    else
                    {
                        if (response.Message != viewModel.MessageTrustFailure)
                        {
                            // If the message isn't TrustFailure, the HandleUrlValidation() method hasn't handled that state,
                            // So we need to handle it here.

                            DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, response.Message, viewModel.LabelOk, string.Empty);
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Exceptions are only logged; no alert is shown, and IsBusy is still reset
                    // below.
                    Helper.Logger.WriteLine(exc.Message);
                }
            }

            viewModel.IsBusy = false;
        }

        private void OnShowHidePin(object sender, EventArgs eventArgs)
        {
            // Flips the PIN visibility each time it is tapped.
            viewModel.IsPinVisible = !viewModel.IsPinVisible;
        }

        private void OnSettingsTapped(object sender, EventArgs eventArgs)
        {
            // Ignored while busy; when a PIN is enabled, the overlay opens only after the correct
            // PIN is entered.
            if (viewModel.IsBusy)
            {
                return;
            }

            if (viewModel.IsPinEnabled)
            {
                ShowPinInputPopup();
            }
            else
            {
                ShowSettings();
            }
        }

        private void ShowSettings()
        {
            viewModel.IsSettingsOverlayVisible = true;
            // The backup is taken each time the overlay opens, whether it was reached through the
            // PIN prompt or directly.
            viewModel.BackupSettings();
        }

        private void OnStoreSettings()
        {
            // A store request made while a URL check is still running is dropped, so two checks
            // never overlap here.
            if (viewModel.UrlValidator.IsBusy)
            {
                return;
            }

            // Unfocus all entry fields
            entryFixedUrl.Unfocus();
            entryTimeout.Unfocus();
            entryPin.Unfocus();

            if (viewModel.IsFixedUrlEnabled)
            {
#pragma warning disable 4014
                // Validation does not happen here: CheckSettings runs later from
                // OnUrlCheckCompleted, and only if the check succeeds and preventSettingsCheck is
                // false.
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await viewModel.UrlValidator.CheckUrl(viewModel.FixedUrl);
                });
#pragma warning restore 4014
            }
            else
            {
                CheckSettings();
            }
        }

        /// <summary>
        /// Checks the timeout first, then the PIN; the first failure shows a single alert and
        /// leaves the overlay open without storing anything.
        /// </summary>
        private void CheckSettings()
        {
            bool res = true;

            if (viewModel.IsTimeoutEnabled)
            {
                // Parses with the current culture and includes the bound: "0" and "abc" are
                // rejected, while "1" and "15" are accepted.
                if (!double.TryParse(viewModel.Timeout, out double timeout) || timeout < 1)
                {
                    DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, viewModel.MessageInvalidTimeout, viewModel.LabelOk, string.Empty);
                    res = false;
                }
            }

            // The PIN is checked only if the timeout check passed, so at most one alert is shown.
            if (res && viewModel.IsPinEnabled && string.IsNullOrWhiteSpace(viewModel.Pin))
            {
                DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, viewModel.MessagePinMissing, viewModel.LabelOk, string.Empty);
                res = false;
            }

            if (res)
            {
                viewModel.IsSettingsOverlayVisible = false;

                viewModel.StoreSettings();
            }
        }

        /// <summary>
        /// Key reports whether the check succeeded; the privacy button is shown only when both Key
        /// and Value are true.
        /// </summary>
        private void OnUrlCheckCompleted(KeyValuePair<bool, bool> urlKvp, string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (urlKvp.Key)
                {
                    if (!preventSettingsCheck)
                    {
                        CheckSettings();
                    }
                }
                else if (message != viewModel.MessageTrustFailure)
                {
                    DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.LabelError, message, viewModel.LabelOk, string.Empty);
                }

                viewModel.IsPrivacyButtonVisible = urlKvp.Key && urlKvp.Value;

                if (viewModel.IsPrivacyButtonVisible)
                {
                    // Raises a change notification for LabelPrivacy whenever the button is shown,
                    // so its bound label refreshes.
                    viewModel.RaisePropertyChanged("LabelPrivacy");
                }

                // Reset after every result, so only the first result after the startup check skips
                // CheckSettings.
                preventSettingsCheck = false;
            });
        }

        private void ShowPinInputPopup()
        {
            // The popup starts with empty text and offers the OK and Cancel labels as buttons.
            var popup = new InputPopup(viewModel.MessageEnterPin, string.Empty, new string[] { viewModel.LabelOk, viewModel.LabelCancel });

            popup.InputPopupClosed += OnPinEntered;

            popup.Show();
        }

        private void OnPinEntered(object sender, InputPopup.InputPopupClosedArgs eventArgs)
        {
            // The button is identified by its label text, so any button other than OK, such as
            // Cancel, does nothing.
            if (eventArgs.Button != viewModel.LabelOk)
            {
                return;
            }

            // The entered text must match the stored AP_Pin exactly, including case and
            // whitespace.
            string pin = ApplicationPropertyManager.Instance.GetPropertyValueString("AP_Pin");

            if (eventArgs.Text == pin)
            {
                ShowSettings();
            }
            else
            {
                DependencyService.Get<IMessageHelper>().DisplayToast(viewModel.MessageInvalidPin, true);
            }
        }

        private void OnIsFixedUrlEnabledToggled(object sender, ToggledEventArgs eventArgs)
        {
            if (eventArgs.Value)
            {
                // Turning a switch on moves focus to its matching entry; turning it off does
                // nothing.
                entryFixedUrl.Focus();
            }
        }

        private void OnIsTimeoutEnabledToggled(object sender, ToggledEventArgs eventArgs)
        {
            if (eventArgs.Value)
            {
                entryTimeout.Focus();
            }
        }
        
        private void OnIsPinEnabledToggled(object sender, ToggledEventArgs eventArgs)
        {
            if (eventArgs.Value)
            {
                entryPin.Focus();
            }
        }

        private void OnPrivacyButtonTapped(object sender, EventArgs eventArgs)
        {
#pragma warning disable 4014
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Navigation.PushAsync(new PrivacyProtection.PrivacyProtectionPage());
            });
#pragma warning restore 4014
        }

        async void Handle_ConnectionTestTapped(object sender, EventArgs e)
        {
        }

        async void Handle_ApiTestTapped(object sender, EventArgs e)
        {
        }

        private void OnContactTapped(object sender, EventArgs eventArgs)
        {
#pragma warning disable 4014
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Set busy flag to prevent multi taps
                viewModel.IsBusy = true;

                // Sleep in order to give animation thread a chance to work...
                await Task.Delay(100);

                LoginContactFormPage loginContactFormPage = new LoginContactFormPage();

                await Navigation.PushAsync(loginContactFormPage);

                // Reset only after the contact page push has completed.
                viewModel.IsBusy = false;
            });
#pragma warning restore 4014
        }
    }
}
