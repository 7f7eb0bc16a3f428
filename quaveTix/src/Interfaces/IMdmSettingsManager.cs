using System;

namespace quaveTix.Interfaces
{
    /// <summary>
    /// Interface IMdmSettingsManager.
    /// </summary>
    public interface IMdmSettingsManager
    {
        /// <summary>
        /// Raised when mdm settings checked.
        /// </summary>
        event EventHandler MdmSettingsChecked;

        /// <summary>
        /// Called, when mdm settings checked.
        /// </summary>
        void OnMdmSettingsChecked();
    }

    /// <summary>
    /// Mdm keys utility class.
    /// </summary>
    public static class MdmKeys
    {
        /// <summary>
        /// The flag if device administration is activated.
        /// </summary>
        public const string KEY_MDM_ACTIVE = "sam_settings_mdm_active";
        /// <summary>
        /// The flag if admin pin functionality activated.
        /// </summary>
        public const string KEY_PIN_ACTIVE = "sam_settings_admin_pin_active";
        /// <summary>
        /// The admin pin.
        /// </summary>
        public const string KEY_PIN_VALUE = "sam_settings_admin_pin";
        /// <summary>
        /// The flag if fixed url functionality active.
        /// </summary>
        public const string KEY_FIXED_URL_ACTIVE = "sam_settings_fixed_url";
        /// <summary>
        /// The fixed url.
        /// </summary>
        public const string KEY_FIXED_URL_VALUE = "sam_settings_fixed_url_value";
        /// <summary>
        /// The flag if login timeout is active.
        /// </summary>
        public const string KEY_TIMEOUT_ACTIVE = "sam_settings_enable_login_timeout";
        /// <summary>
        /// The login timeout value.
        /// </summary>
        public const string KEY_TIMEOUT_VALUE = "sam_settings_login_timeout_value";
    }
}
