/*
 * Reads the app's managed-configuration restrictions and, when the bundle marks MDM as active,
 * applies admin PIN, fixed server URL and login timeout settings to ApplicationPropertyManager.
 * Each outcome is reported as keyed app state feedback. InitRestrictionBundle must run first: it
 * stores the bundle from RestrictionsManager in a static field that SetupRestrictions and every
 * helper read, and SetupRestrictions does nothing while that field is null. When MDM is active,
 * each helper either writes its properties or removes them, so values from an earlier policy do
 * not linger. MdmSettingsChecked fires after the checks whenever a bundle exists, even when MDM is
 * inactive.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Plugin.CurrentActivity;
using Android.Content;
using Android.OS;
using Androidx.Enterprise.Feedback;
using quaveTix.Droid;
using quaveTix.Interfaces;
using quaveTix.Manager.data;

namespace quaveTix.Droid.DependencyService
{
    public class MdmSettingsManagerImpl : IMdmSettingsManager
    {
        /// <summary>
        /// Static and shared by every instance, so a bundle loaded once by InitRestrictionBundle
        /// serves all later SetupRestrictions calls.
        /// </summary>
        public static Bundle RestrictionBundle;

        /// <summary>
        /// The backing event is static, so a handler added through any instance's interface is
        /// called when any instance raises it.
        /// </summary>
        private static event EventHandler MdmSettingsChecked;
        event EventHandler IMdmSettingsManager.MdmSettingsChecked
        {
            add => MdmSettingsChecked += value;
            remove => MdmSettingsChecked -= value;
        }

        public void OnMdmSettingsChecked()
        {
            MdmSettingsChecked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns true only when the current activity is a MainActivity and RestrictionsManager
        /// returned a bundle; in every other case it returns false and RestrictionBundle may be
        /// null.
        /// </summary>
        public static bool InitRestrictionBundle()
        {
            if (!(CrossCurrentActivity.Current.Activity is MainActivity mainActivity))
            {
                return false;
            }

            var restrictionsManager = (Android.Content.RestrictionsManager)mainActivity.GetSystemService(Context.RestrictionsService);
            RestrictionBundle = restrictionsManager?.ApplicationRestrictions;
            return RestrictionBundle != null;
        }

        public void SetupRestrictions()
        {
            if (RestrictionBundle == null)
            {
                return;
            }

            // When the bundle does not mark MDM as active, none of the helpers run, so properties
            // written under an earlier policy stay as they are.
            if (IsManagedByMdm())
            {
                SetupPinSettings();
                SetupUrlSettings();
                SetupTimoutSettings();
            }

            OnMdmSettingsChecked();
        }

        /// <summary>
        /// Wraps a single keyed state in a one-item collection and hands it to the reporter held by
        /// MainActivity.
        /// </summary>
        private static void SendFeedback(int severityInfo, string key, string message)
        {
            ICollection<KeyedAppState> appStates = new List<KeyedAppState>();
            appStates.Add(KeyedAppState.Builder()
                .SetSeverity(severityInfo)
                .SetKey(key)
                .SetMessage(message)
                .Build());
            MainActivity.AppStatesReporter.SetStates(appStates);
        }

        private static bool IsManagedByMdm()
        {
            if (RestrictionBundle == null)
            {
                return false;
            }

            // A missing key counts as false, so a bundle without the flag is treated as unmanaged.
            // The result is reported as feedback on every call.
            var mdmActive = RestrictionBundle.ContainsKey("sam_settings_mdm_active") && RestrictionBundle.GetBoolean("sam_settings_mdm_active");
            SendFeedback(KeyedAppState.SeverityInfo, "sam_settings_mdm_active", mdmActive ? "mdm active" : "mdm not active");

            return mdmActive;
        }

        private static void SetupPinSettings()
        {
            if (RestrictionBundle == null)
            {
                return;
            }

            // check if there are managed pin settings and if yes set them, otherwise reset them
            bool adminPinActive = RestrictionBundle.ContainsKey("sam_settings_admin_pin_active") && RestrictionBundle.GetBoolean("sam_settings_admin_pin_active");
            // The PIN counts only if it is present and not blank.
            bool adminPinActiveNotEmpty = RestrictionBundle.ContainsKey("sam_settings_admin_pin") && !string.IsNullOrWhiteSpace(RestrictionBundle.GetString("sam_settings_admin_pin"));

            // Both conditions are required. For example, if the active flag is true but the PIN is
            // "  ", the PIN properties are removed rather than set.
            if (adminPinActive && adminPinActiveNotEmpty)
            {
                var appPropertyManager = ApplicationPropertyManager.Instance;
                appPropertyManager.SetPropertyValue("AP_PinEnabled", true);
                appPropertyManager.SetPropertyValue("AP_Pin", RestrictionBundle.GetString("sam_settings_admin_pin"));

                SendFeedback(KeyedAppState.SeverityInfo, "sam_settings_admin_pin", "setting admin pin success");
            }
            else // reset the settings if not available or not active
            {
                var appPropertyManager = ApplicationPropertyManager.Instance;
                appPropertyManager.RemoveProperty("AP_PinEnabled");
                appPropertyManager.RemoveProperty("AP_Pin");

                SendFeedback(KeyedAppState.SeverityInfo, "sam_settings_admin_pin", "reset admin pin successfully");
            }
        }

        private static void SetupUrlSettings()
        {
            if (RestrictionBundle == null)
            {
                return;
            }

            bool fixedUrlActive = RestrictionBundle.ContainsKey("sam_settings_fixed_url") && RestrictionBundle.GetBoolean("sam_settings_fixed_url");
            bool fixedUrlValueNotEmpty = RestrictionBundle.ContainsKey("sam_settings_fixed_url_value") && !string.IsNullOrWhiteSpace(RestrictionBundle.GetString("sam_settings_fixed_url_value"));

            bool urlOk = false;
            var appPropertyManager = ApplicationPropertyManager.Instance;
            if (fixedUrlActive && fixedUrlValueNotEmpty)
            {
                // check url format
                var fixedUrl = RestrictionBundle.GetString("sam_settings_fixed_url_value");
                var isValid = Uri.TryCreate(fixedUrl, UriKind.Absolute, out var uriResult) && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
                if (!isValid)
                {
                    SendFeedback(KeyedAppState.SeverityError, "sam_settings_fixed_url", "setting url failed because of invalid uri");
                }
                else
                {
                    urlOk = true;
                    appPropertyManager.SetPropertyValue("AP_FixedUrlEnabled", true);
                    appPropertyManager.SetPropertyValue("AP_FixedUrl", RestrictionBundle.GetString("sam_settings_fixed_url_value"));

                    SendFeedback(KeyedAppState.SeverityInfo, "sam_settings_fixed_url", "setting url success");
                }
            }
            else if (fixedUrlActive && !fixedUrlValueNotEmpty)
            {
                SendFeedback(KeyedAppState.SeverityError, "sam_settings_fixed_url", "setting url failed because of empty url");
            }
            else
            {
                SendFeedback(KeyedAppState.SeverityInfo, "sam_settings_fixed_url", "reset fixed url success");
            }

            // use standard url settings
            if (!urlOk)
            {
                appPropertyManager.RemoveProperty("AP_FixedUrlEnabled");
                appPropertyManager.RemoveProperty("AP_FixedUrl");
            }
        }

        private static void SetupTimoutSettings()
        {
            if (RestrictionBundle == null)
            {
                return;
            }

            bool timeoutActive = RestrictionBundle.ContainsKey("sam_settings_enable_login_timeout") && RestrictionBundle.GetBoolean("sam_settings_enable_login_timeout");
            bool timeoutSettingsOk = false;
            if (timeoutActive)
            {
                // check for valid timeout value
                if (!RestrictionBundle.ContainsKey("sam_settings_login_timeout_value"))
                {
                    SendFeedback(KeyedAppState.SeverityError, "sam_settings_enable_login_timeout",
                        "timeout enabled but no timeout value found");
                }
                else
                {
                    var timeoutFromPolicy = RestrictionBundle.GetInt("sam_settings_login_timeout_value");
                    // Values of zero or below become 1; for example, 15 stays 15, and 0 or -5
                    // become 1.
                    var timeoutValue = timeoutFromPolicy > 0 ? timeoutFromPolicy : 1;

                    var appPropertyManager = ApplicationPropertyManager.Instance;
                    appPropertyManager.SetPropertyValue("AP_TimeoutEnabled", true);
                    // The timeout is stored as a double, converted from the integer in the policy.
                    appPropertyManager.SetPropertyValue("AP_Timeout", Convert.ToDouble(timeoutValue));

                    if (timeoutFromPolicy == 0)
                    {
                        SendFeedback(KeyedAppState.SeverityInfo, "sam_settings_enable_login_timeout",
                            "timeout value is 0. setting timeout to 1. when enabled the timeout value should be greater than 0");
                    }
                    else
                    {
                        SendFeedback(KeyedAppState.SeverityInfo, "sam_settings_enable_login_timeout",
                            "setting timeout success");
                    }

                    timeoutSettingsOk = true;
                }
            }
            else
            {
                SendFeedback(KeyedAppState.SeverityInfo, "sam_settings_enable_login_timeout", "reset timeout success");
            }

            // Reached when the timeout is disabled or has no value key. Both timeout properties
            // are then removed so the app's standard timeout applies.
            if (!timeoutSettingsOk)
            {
                // use standard timeout settings
                var appPropertyManager = ApplicationPropertyManager.Instance;
                appPropertyManager.RemoveProperty("AP_TimeoutEnabled");
                appPropertyManager.RemoveProperty("AP_Timeout");
            }
        }
    }
}
