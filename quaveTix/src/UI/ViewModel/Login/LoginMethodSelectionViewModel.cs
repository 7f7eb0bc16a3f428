/*
 * Backs a login screen whose settings overlay edits a fixed URL, a login timeout, terminal mode
 * and a PIN lock, and supplies its localized texts. The editable values are bindable properties:
 * LoadSettings fills them from ApplicationPropertyManager, and StoreSettings writes them back,
 * then reloads them so the view shows what was actually stored. BackupSettings copies the current
 * values into the *Backup properties. CloseSettingsCommand then uses RestoreSettings to throw away
 * edits that were never stored, so the backup has to be taken before editing starts.
 * StoreSettingsCommand persists nothing itself; it only invokes the callback passed to the
 * constructor.
 */
using quaveTix.Manager.data;
using quaveTix.Models.Labels;
using quaveTix.Core;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.Login
{
    public class LoginMethodSelectionViewModel : BaseViewModel
    {
        private bool isSettingsOverlayVisible;
        private bool isFixedUrlEnabled;
        private bool isTimeoutEnabled;
        private string fixedUrl;
        private string timeout;
        private bool isTerminalModeEnabled;
        private bool isPinEnabled;
        private string pin;
        private bool isPinVisible;
        private bool isPrivacyButtonVisible;
        /// <summary>
        /// Has a private setter, so bound views can read this flag but only this class can change
        /// it.
        /// </summary>
        private bool isMdmCheckDone;
        /// <summary>
        /// Starts as an empty string rather than null, so a binding shows a blank build number
        /// until AppBuildNumber is assigned.
        /// </summary>
        private string appBuildNumber = string.Empty;
        private Command closeSettingsCommand;
        private Command storeSettingsCommand;
        /// <summary>
        /// Readonly and fixed at construction. It may be null, and then StoreSettingsCommand does
        /// nothing because the call uses ?.Invoke.
        /// </summary>
        private readonly Action storeSettingsCallback;

        /// <summary>
        /// The backup properties hold the snapshot written by BackupSettings and read by
        /// RestoreSettings. Until BackupSettings runs they keep their defaults (false or null), and
        /// RestoreSettings would copy those defaults into the live settings.
        /// </summary>
        public bool IsFixedUrlEnabledBackup { get; set; }
        public string FixedUrlBackup { get; set; }
        public bool IsTimeoutEnabledBackup { get; set; }
        public string TimeoutBackup { get; set; }
        public bool IsTerminalModeEnabledBackup { get; set; }
        public bool IsPinEnabledBackup { get; set; }
        public string PinBackup { get; set; }

        public bool IsMdmCheckDone
        {
            get { return isMdmCheckDone; }
            private set
            {
                isMdmCheckDone = value;
                RaisePropertyChanged("IsMdmCheckDone");
            }
        }

        /// <summary>
        /// Created in the constructor. Its IsBusy state decides whether CloseSettingsCommand may
        /// close the overlay.
        /// </summary>
        public UrlValidationBehavior UrlValidator { get; set; }

        public LoginMethodSelectionViewModel(Action storeSettings)
        {
            storeSettingsCallback = storeSettings;
            UrlValidator = new UrlValidationBehavior();
        }

        public ICommand CloseSettingsCommand {
            get {
                // The command is created on first access and cached, so every binding gets the
                // same instance. While the URL validator reports busy, closing is ignored and the
                // overlay stays open. Otherwise the overlay is hidden and the pre-edit snapshot is
                // put back, discarding unsaved edits.
                return closeSettingsCommand ?? (closeSettingsCommand = new Command(() => {
                    if (!UrlValidator.IsBusy) {
                        this.IsSettingsOverlayVisible = false;
                        RestoreSettings();
                    }
                }));
            }
        }

        public ICommand StoreSettingsCommand {
            get {
                // Created once and cached. The command only forwards to the constructor callback,
                // so what happens on store depends entirely on that callback.
                return storeSettingsCommand ?? (storeSettingsCommand = new Command(() => {
                    storeSettingsCallback?.Invoke();
                }));
            }
        }

        #region methods

        /// <summary>
        /// Writes each on/off flag unconditionally. For an enabled option it also writes the
        /// option's value; for a disabled option it removes the value key, so no old URL, timeout
        /// or PIN stays stored behind a switched-off flag.
        /// </summary>
        public void StoreSettings()
        {
            ApplicationPropertyManager.Instance.SetPropertyValue("AP_FixedUrlEnabled", IsFixedUrlEnabled);
            if (IsFixedUrlEnabled)
            {
                ApplicationPropertyManager.Instance.SetPropertyValue("AP_FixedUrl", FixedUrl);
                // An enabled fixed URL is also written to AP_Url, replacing whatever URL was
                // stored there.
                ApplicationPropertyManager.Instance.SetPropertyValue("AP_Url", FixedUrl);
            } else
            {
                ApplicationPropertyManager.Instance.RemoveProperty("AP_FixedUrl");
            }
            ApplicationPropertyManager.Instance.SetPropertyValue("AP_TimeoutEnabled", IsTimeoutEnabled);
            if (IsTimeoutEnabled)
            {
                // double.TryParse uses the current culture and leaves time at 0 when parsing
                // fails. Any value that is not above zero is then stored as 1. For example, "abc"
                // and "-3" both store 1, and "15" stores 15.0.
                double time = 0;
                double.TryParse(Timeout, out time);

                ApplicationPropertyManager.Instance.SetPropertyValue("AP_Timeout", time > 0.0 ? time : 1);
            } else
            {
                ApplicationPropertyManager.Instance.RemoveProperty("AP_Timeout");
            }
            ApplicationPropertyManager.Instance.SetPropertyValue("AP_TerminalModeEnabled", IsTerminalModeEnabled);
            ApplicationPropertyManager.Instance.SetPropertyValue("AP_PinEnabled", IsPinEnabled);
            if (IsPinEnabled)
            {
                ApplicationPropertyManager.Instance.SetPropertyValue("AP_Pin", Pin);
            } else
            {
                ApplicationPropertyManager.Instance.RemoveProperty("AP_Pin");
            }
            // Reloading after the writes replaces the typed values with their stored form. For
            // example, typing "0" stores 1 and the field then shows "1"; typing "2.7" stores 2.7,
            // but the reload shows "2".
            LoadSettings();
        }

        /// <summary>
        /// Reads every setting back from ApplicationPropertyManager. Each flag defaults to false
        /// when its key is missing.
        /// </summary>
        public void LoadSettings()
        {
            IsFixedUrlEnabled = ApplicationPropertyManager.Instance.IsPropertyValueTrue("AP_FixedUrlEnabled", false);
            FixedUrl = ApplicationPropertyManager.Instance.GetPropertyValueString("AP_FixedUrl");
            IsTimeoutEnabled = ApplicationPropertyManager.Instance.IsPropertyValueTrue("AP_TimeoutEnabled", false);
            object obj = ApplicationPropertyManager.Instance.GetPropertyValue("AP_Timeout");
            // The stored timeout is accepted only if it is a boxed double; any other type, or a
            // missing value, gives an empty field.
            if (obj is double)
            {
                double time = (double) obj;
                // The cast to int truncates toward zero, and only results above zero are shown.
                // For example, 2.7 shows "2", while 0.5 truncates to 0 and shows an empty string.
                int timeInt = (int) time;

                Timeout = timeInt > 0 ? timeInt.ToString() : string.Empty;
            } else
            {
                Timeout = string.Empty;
            }
            IsTerminalModeEnabled = ApplicationPropertyManager.Instance.IsPropertyValueTrue("AP_TerminalModeEnabled", false);
            IsPinEnabled = ApplicationPropertyManager.Instance.IsPropertyValueTrue("AP_PinEnabled", false);
            // The PIN is read whether or not the PIN lock is enabled.
            Pin = ApplicationPropertyManager.Instance.GetPropertyValueString("AP_Pin");
        }

        /// <summary>
        /// Copies the seven editable settings into the backup properties. It has to run before
        /// editing begins for CloseSettingsCommand to restore the pre-edit state. It does not back
        /// up IsPinVisible or the overlay flag.
        /// </summary>
        public void BackupSettings()
        {
            IsFixedUrlEnabledBackup = IsFixedUrlEnabled;
            FixedUrlBackup = FixedUrl;
            IsTimeoutEnabledBackup = IsTimeoutEnabled;
            TimeoutBackup = Timeout;
            IsTerminalModeEnabledBackup = IsTerminalModeEnabled;
            IsPinEnabledBackup = IsPinEnabled;
            PinBackup = Pin;
        }

        /// <summary>
        /// Assigns through the public setters, so each restored value raises PropertyChanged and
        /// the view refreshes. Nothing is written to ApplicationPropertyManager here.
        /// </summary>
        public void RestoreSettings()
        {
            IsFixedUrlEnabled = IsFixedUrlEnabledBackup;
            FixedUrl = FixedUrlBackup;
            IsTimeoutEnabled = IsTimeoutEnabledBackup;
            Timeout = TimeoutBackup;
            IsTerminalModeEnabled = IsTerminalModeEnabledBackup;
            IsPinEnabled = IsPinEnabledBackup;
            Pin = PinBackup;
        }

        #endregion

        #region propertys

        public string AppBuildNumber
        {
            get { return appBuildNumber; }
            set {
                appBuildNumber = value;
                RaisePropertyChanged("AppBuildNumber");
            }
        }

        /// <summary>
        /// Set to false by CloseSettingsCommand when the validator is not busy.
        /// </summary>
        public bool IsSettingsOverlayVisible
        {
            get { return isSettingsOverlayVisible; }
            set
            {
                isSettingsOverlayVisible = value;
                RaisePropertyChanged("IsSettingsOverlayVisible");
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

        public bool IsTimeoutEnabled
        {
            get { return isTimeoutEnabled; }
            set
            {
                isTimeoutEnabled = value;
                RaisePropertyChanged("IsTimeoutEnabled");
            }
        }

        public string FixedUrl
        {
            get { return fixedUrl; }
            set
            {
                fixedUrl = value;
                RaisePropertyChanged("FixedUrl");
            }
        }

        public string Timeout
        {
            get { return timeout; }
            set
            {
                timeout = value;
                RaisePropertyChanged("Timeout");
            }
        }

        public bool IsTerminalModeEnabled
        {
            get { return isTerminalModeEnabled; }
            set
            {
                isTerminalModeEnabled = value;
                RaisePropertyChanged("IsTerminalModeEnabled");
            }
        }

        public bool IsPinEnabled
        {
            get { return isPinEnabled; }
            set
            {
                isPinEnabled = value;
                RaisePropertyChanged("IsPinEnabled");
            }
        }

        public string Pin
        {
            get { return pin; }
            set
            {
                pin = value;
                RaisePropertyChanged("Pin");
            }
        }

        public bool IsPinVisible
        {
            get { return isPinVisible; }
            set
            {
                isPinVisible = value;
                RaisePropertyChanged("IsPinVisible");
                // ShowHidePinImageSource is computed from IsPinVisible, so it is notified here
                // too; without that the icon would not switch when the PIN is shown or hidden.
                RaisePropertyChanged("ShowHidePinImageSource");
            }
        }

        public string ShowHidePinImageSource
        {
            // Returns the "visibility off" icon while the PIN is shown and the "visibility" icon
            // while it is hidden.
            get { return IsPinVisible ? "ic_visibility_off_black_24dp" : "ic_visibility_black_24dp"; }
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

        public bool IsConnectionTestOptionVisible
        {
            get
            {
                // Always returns false and has no setter or change notification, so bound elements
                // stay hidden.
                return false;
            }
        }

        public string LabelPrivacy
        {
            get
            {
                // Unlike the other labels, this text comes from LabelManager rather than from
                // LocalizationPortableLib.
                return LabelManager.Instance.GetLabel<RLoginLabels>("login_LegalNotice", false); 
            }
        }

        // COMMON LABELS
        public string LabelError
        {
            // This label and all those below it are looked up on every read, with no cached field.
            get { return LocalizationPortableLib.Localize.GetString("Error"); }
        }

        public string LabelOk
        {
            get { return LocalizationPortableLib.Localize.GetString("Ok"); }
        }

        public string LabelCancel
        {
            get { return LocalizationPortableLib.Localize.GetString("Cancel"); }
        }

        public string LabelNote
        {
            get { return LocalizationPortableLib.Localize.GetString("Note"); }
        }

        public string LabelManually
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_manually"); }
        }

        public string LabelQRCode
        {
            get { return LocalizationPortableLib.Localize.GetString("place_selection_option_qr_code"); }
        }

        public string LabelSelectLoginMethod
        {
            get { return LocalizationPortableLib.Localize.GetString("common_select_login_method"); }
        }

        public string LabelSettings
        {
            get { return LocalizationPortableLib.Localize.GetString("menu_settings"); }
        }

        public string LabelFixedUrlOn
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_fixed_url_on"); }
        }

        public string LabelUrlPlaceholder
        {
            get { return LocalizationPortableLib.Localize.GetString("login_entry_url_hint"); }
        }

        public string LabelLoginTimeoutOn
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_login_timeout_on"); }
        }

        public string LabelTimeoutPlaceholder
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_enter_timeout_minutes"); }
        }

        public string LabelTerminalModeOn
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_terminal_mode_on"); }
        }

        public string LabelLockSettingsOn
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_lock_settings_on"); }
        }

        public string LabelPinPlaceholder
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_enter_pin"); }
        }

        public string MessageNoPinSet
        {
            // Uses the same resource key as no other property here except MessagePinMissing below.
            get { return LocalizationPortableLib.Localize.GetString("login_no_pin_set"); }
        }

        public string MessageNoInternetConnection
        {
            get { return LocalizationPortableLib.Localize.GetString("not_connected_to_internet"); }
        }

        public string MessageCameraPermissionRequired
        {
            get { return LocalizationPortableLib.Localize.GetString("ios_QR_scanner_need_camera_permission"); }
        }

        public string MessageInvalidQRCode
        {
            get { return LocalizationPortableLib.Localize.GetString("invalid_qr_code"); }
        }

        public string MessageTrustFailure
        {
            get { return LocalizationPortableLib.Localize.GetString("api_response_error_trust_failure"); }
        }

        public string MessageCameraPermissionDenied
        {
            get { return LocalizationPortableLib.Localize.GetString("login_qr_code_cam_permission_denied"); }
        }

        public string MesasgNoCameraAvailable
        {
            get { return LocalizationPortableLib.Localize.GetString("login_qr_code_no_camera_available"); }
        }

        public string MessageInvalidPin
        {
            get { return LocalizationPortableLib.Localize.GetString("terminal_mode_logout_dialog_wrong_pin"); }
        }

        public string MessageInvalidUrl
        {
            get { return LocalizationPortableLib.Localize.GetString("common_message_invalid_url"); }
        }

        public string MessageEnterPin
        {
            get { return LocalizationPortableLib.Localize.GetString("terminal_mode_logout_dialog_headline"); }
        }

        public string MessagePinMissing
        {
            // Returns the same text as MessageNoPinSet, because both use the key login_no_pin_set.
            get { return LocalizationPortableLib.Localize.GetString("login_no_pin_set"); }
        }

        public string MessageInvalidTimeout
        {
            get { return LocalizationPortableLib.Localize.GetString("common_message_invalid_timeout"); }
        }

        public string MessageAutoLogoutAlert
        {
            get { return LocalizationPortableLib.Localize.GetString("menu_auto_logout_alert_text"); }
        }

        public string LabelNotACustomerYet
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_not_a_customer_yet"); }
        }

        #endregion
    }
}
