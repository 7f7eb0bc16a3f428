/*
 * Backs a Xamarin.Forms login screen by holding the server URL, credentials and visibility flags
 * as bindable properties that raise a change notification on each set. It also exposes localized
 * texts read through LabelManager or LocalizationPortableLib. The constructor seeds Url from
 * persisted application properties, preferring the fixed URL when the fixed-URL flag is on. Once a
 * user record exists, StoreLoginData copies its URL, login name and token into application
 * properties and sets the logged-in flag that IsLoggedIn reads. ResetPassword sends a reset
 * request for the entered email or login against the current Url while toggling IsBusy.
 */
using quaveTix.Core;
using quaveTix.Interfaces;
using quaveTix.Manager.Api.Response;
using quaveTix.Manager.data;
using quaveTix.Models.Labels;
using System.Threading.Tasks;
using Version.Plugin;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.Login
{
    public class LoginViewModel : BaseViewModel
    {

        private string url;
        private string username;
        private string password;
        private bool isPasswordVisible;
        private bool isLoginVisible;
        private bool isPrivacyButtonVisible;
        private bool isFixedUrlEnabled;
        private bool isResetPasswordDialogVisible;
        /// <summary>
        /// Read by ResetPassword; a null, empty or whitespace value means no request is sent.
        /// </summary>
        private string resetPasswordEmailOrLogin;

        /// <summary>
        /// Unlike the bound properties below, setting this auto-property raises no change
        /// notification.
        /// </summary>
        public bool IsUrlValid { get; set; }
        public UrlValidationBehavior UrlValidator { get; set; }

        public LoginViewModel()
        {
            UrlValidator = new UrlValidationBehavior();
            // Read before Url is set because this flag decides which stored property becomes the
            // URL.
            IsFixedUrlEnabled = ApplicationPropertyManager.Instance.IsPropertyValueTrue("AP_FixedUrlEnabled", false);
            string fixedUrl = ApplicationPropertyManager.Instance.GetPropertyValueString("AP_FixedUrl");
            // With the flag on, the stored AP_Url is not used; with it off, the URL last written
            // by StoreLoginData is prefilled.
            Url = IsFixedUrlEnabled ? fixedUrl : ApplicationPropertyManager.Instance.GetPropertyValueString(
               "AP_Url");
            // Credentials always start empty; only the URL is restored from storage.
            Username = string.Empty;
            Password = string.Empty;
        }

        /// <summary>
        /// Reports the flag that StoreLoginData sets, which stays unset until that method has found
        /// a user.
        /// </summary>
        public bool IsLoggedIn()
        {
            return ApplicationPropertyManager.Instance.IsPropertyValueTrue("AP_LoggedIn", false);
        }

        public void StoreLoginData()
        {
            // init dbmanager while working with usermanager
            DBManager.GetInstance();
            // Only a non-null user is copied; without a user record nothing is written and the
            // logged-in flag keeps its previous value.
            RUser user = new UserManager().GetUser();
            if(user != null)
            { 
                ApplicationPropertyManager.Instance.SetPropertyValue("AP_Url", user.Url);
                ApplicationPropertyManager.Instance.SetPropertyValue("AP_Username", user.LoginName);
                ApplicationPropertyManager.Instance.SetPropertyValue("AP_Token", user.Token);
                // Written after the URL, name and token, so the flag is set only once those values
                // have been stored.
                ApplicationPropertyManager.Instance.SetPropertyValue("AP_LoggedIn", (object)true);
            }
          }

        /// <summary>
        /// With a blank ResetPasswordEmailOrLogin this returns a new, empty SamResponse and never
        /// calls the server, so callers must inspect the response rather than assume a reset was
        /// requested.
        /// </summary>
        public async Task<SamResponse> ResetPassword()
        {
            IsBusy = true;
            // Waits 100 ms after raising IsBusy and before any work starts.
            await Task.Delay(100);

            SamResponse samResponse;
            if (!string.IsNullOrWhiteSpace(ResetPasswordEmailOrLogin))
            {
                // Uses the current Url, which may be the fixed URL chosen in the constructor.
                samResponse = await PasswordManager.Instance.Reset(Url, ResetPasswordEmailOrLogin);
            }
            else
            {
                samResponse = new SamResponse();
            }
            // Cleared only when Reset completes normally; if it throws, IsBusy stays true.
            IsBusy = false;
            return samResponse;
        }

        //Properties

        public string AppBuildNumber
        {
            get
            {
                // Looked up again on each read; a non-blank value such as 2.1 yields "Version
                // 2.1".
                string version = new DeviceInfoManager().GetVersionAndBuildNumber();
                if (!string.IsNullOrWhiteSpace(version))
                {
                    return $"Version {version}";
                }
                else
                {
                    // Used when the device string is null, empty or whitespace, giving "Version
                    // <plugin version>:<build number>", for example "Version 3.0:412".
                    string samBuildNumber = DependencyService.Get<IDeviceInformation>().GetSamBuildNo();
                    string locationMapsBuildNumber = CrossVersion.Current.Version;
                    return $"Version {locationMapsBuildNumber}:{samBuildNumber}";
                }
            }
        }


        //Bindings
        public string Url
        {
            get { return url; }
            set
            {
                url = value;
                RaisePropertyChanged("Url");
            }
        }

        public string Username
        {
            get { return username; }
            set
            {
                username = value;
                RaisePropertyChanged("Username");
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                password = value;
                RaisePropertyChanged("Password");
            }
        }

        public bool IsPasswordVisible
        {
            get { return isPasswordVisible; }
            set
            {
                isPasswordVisible = value;
                RaisePropertyChanged("IsPasswordVisible");
                // ShowHidePasswordImageSource is derived from this flag, so its change is raised
                // here too, otherwise a bound icon would keep showing the old image.
                RaisePropertyChanged("ShowHidePasswordImageSource");
            }
        }

        public bool IsLoginVisible
        {
            get { return isLoginVisible; }
            set
            {
                isLoginVisible = value;
                RaisePropertyChanged("IsLoginVisible");
            }
        }

        public bool IsPrivacyButtonVisible
        {
            get { return isPrivacyButtonVisible; }
            set
            {
                isPrivacyButtonVisible = value;
                RaisePropertyChanged("IsPrivacyButtonVisible");
            }
        }

        public bool IsFixedUrlEnabled
        {
            get { return isFixedUrlEnabled; }
            set
            {
                isFixedUrlEnabled = value;
                RaisePropertyChanged("IsFixedUrlEnabled");
            }
        }

        public bool IsResetPasswordDialogVisible
        {
            get { return isResetPasswordDialogVisible; }
            set
            {
                isResetPasswordDialogVisible = value;
                RaisePropertyChanged("IsResetPasswordDialogVisible");
            }
        }

        public string ResetPasswordEmailOrLogin
        {
            get
            {
                return resetPasswordEmailOrLogin;
            }
            set
            {
                resetPasswordEmailOrLogin = value;
                RaisePropertyChanged("ResetPasswordEmailOrLogin");
            }
        }

        public string ShowHidePasswordImageSource
        {
            get
            {
                // While the password is hidden the plain visibility icon is returned, and the
                // crossed-out one while it is shown.
                if (!IsPasswordVisible)
                {
                    return "ic_visibility_black_24dp";
                }
                else
                {
                    return "ic_visibility_off_black_24dp";
                }
            }
        }

        //Labels
        public string LabelLogin
        {
            get
            {
                // Login-screen labels come from LabelManager typed by RLoginLabels, each passing
                // false as the second argument; the texts further down use localization resource
                // keys instead.
                return LabelManager.Instance.GetLabel<RLoginLabels>("Login", false);
            }
        }
        public string LabelPrivacy
        {
            get
            {
                return LabelManager.Instance.GetLabel<RLoginLabels>("login_LegalNotice", false);
            }
        }
        public string LabelUsernamePlaceholder
        {
            get
            {
                return LabelManager.Instance.GetLabel<RLoginLabels>("Username", false);
            }
        }
        public string LabelPasswordPlaceholder
        {
            get
            {
                return LabelManager.Instance.GetLabel<RLoginLabels>("Password", false);
            }
        }
        public string LabelUrlPlaceholder
        {
            get
            {
                // Each text is resolved anew on every read and no change notification is raised
                // for it, so a bound label only shows a new value when the binding reads it again.
                return LocalizationPortableLib.Localize.GetString("login_entry_url_hint");
            }
        }

        public string LabelPleaseWait
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("common_message_please_wait");
            }
        }
        public string LabelError
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("Error");
            }
        }
        public string LabelOk
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("Ok");
            }
        }
        public string LabelTitle
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("common_label_login");
            }
        }
        public string LabelCancel
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("Cancel");
            }
        }
        public string LabelFixedUrl
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("common_label_fixed_url");
            }
        }
        public string LabelUrl
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("URL");
            }
        }
        public string LabelSuccess
        {
            get
            {
                // The success title reuses the upload_success resource key.
                return LocalizationPortableLib.Localize.GetString("upload_success");
            }
        }
        public string LabelPasswordResetInfo
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("login_password_reset_info");
            }
        }

        public string LabelPasswordResetError
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("login_password_reset_error");
            }
        }

        public string LabelPasswordResetSuccess
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("login_password_reset_success");
            }
        }

        public string LabelResetPassword
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("common_label_reset_password");
            }
        }

        public string LabelForgottenPassword
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("common_label_forgotten_password");
            }
        }

        public string LabelEmailOrLogin
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("common_label_email_or_login");
            }
        }

        public string MessageNoRiskAssessmentLicenceAvailable
        {
            get
            {
                // Message properties are resolved the same way as the labels, by key on each read.
                return LocalizationPortableLib.Localize.GetString("no_licence_gbu");
            }
        }

        public string MessageInvalidQRCodeFixedUrl
        {
            get
            {
                return LocalizationPortableLib.Localize.GetString("common_message_invalid_qr_fixed_url");
            }
        }

        public string MessageTrustFailure
        {
            get
            {
                // Read on each access like the other messages, with no change notification.
                return LocalizationPortableLib.Localize.GetString("api_response_error_trust_failure");
            }
        }
    }
}
