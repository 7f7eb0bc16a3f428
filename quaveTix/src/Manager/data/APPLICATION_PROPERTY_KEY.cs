namespace quaveTix.Manager.data
{
    /// <summary>
    /// The keys of the values the app keeps in Application.Current.Properties, read and written
    /// through ApplicationPropertyManager. They are string constants, not enum members, because
    /// every ApplicationPropertyManager method takes the key as a string. The values equal the
    /// KEY_* constants of ApplicationPropertyManager.
    /// </summary>
    public static class APPLICATION_PROPERTY_KEY
    {
        /// <summary>Server address of the last login.</summary>
        public const string AP_Url = "AP_Url";

        /// <summary>Login name of the last login.</summary>
        public const string AP_Username = "AP_Username";

        /// <summary>User token of the last login.</summary>
        public const string AP_Token = "AP_Token";

        /// <summary>bool: a user is logged in.</summary>
        public const string AP_LoggedIn = "AP_LoggedIn";

        /// <summary>bool: the server address is fixed (settings overlay or MDM).</summary>
        public const string AP_FixedUrlEnabled = "AP_FixedUrlEnabled";

        /// <summary>The fixed server address.</summary>
        public const string AP_FixedUrl = "AP_FixedUrl";

        /// <summary>bool: the inactivity logout is on.</summary>
        public const string AP_TimeoutEnabled = "AP_TimeoutEnabled";

        /// <summary>double: minutes of inactivity before the logout.</summary>
        public const string AP_Timeout = "AP_Timeout";

        /// <summary>DateTime: when the inactivity logout is due.</summary>
        public const string AP_TimeoutDateTime = "AP_TimeoutDateTime";

        /// <summary>bool: the app runs as a terminal.</summary>
        public const string AP_TerminalModeEnabled = "AP_TerminalModeEnabled";

        /// <summary>bool: the settings overlay is protected by a PIN.</summary>
        public const string AP_PinEnabled = "AP_PinEnabled";

        /// <summary>The PIN of the settings overlay.</summary>
        public const string AP_Pin = "AP_Pin";
    }
}
