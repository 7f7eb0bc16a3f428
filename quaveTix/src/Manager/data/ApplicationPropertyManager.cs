/*
 * Wraps Application.Current.Properties, the Xamarin.Forms key/value dictionary, behind a lazily
 * created singleton and a set of key constants. Reads check for the key first and fall back to a
 * default instead of throwing: a new object, an empty string, or a caller-supplied bool.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace quaveTix.Manager.data
{
    public class ApplicationPropertyManager
    {
        #region KEYS
        public const string KEY_URL = "AP_Url";
        public const string KEY_USERNAME = "AP_Username";

        public const string KEY_TOKEN = "AP_Token";
        public const string KEY_LOGGED_IN = "AP_LoggedIn";

        public const string KEY_FIXED_URL_ENABLED = "AP_FixedUrlEnabled";
        public const string KEY_FIXED_URL = "AP_FixedUrl";

        public const string KEY_TIMEOUT_ENABLED = "AP_TimeoutEnabled";
        public const string KEY_TIMEOUT = "AP_Timeout";
        public const string KEY_TIMEOUT_DATETIME = "AP_TimeoutDateTime";

        public const string KEY_TERMINAL_MODE_ENABLED = "AP_TerminalModeEnabled";

        public const string KEY_PIN_ENABLED = "AP_PinEnabled";
        public const string KEY_PIN = "AP_Pin";
        #endregion KEYS

        /// <summary>
        /// Volatile together with the double-checked lock in Instance, so concurrent first accesses
        /// create only one instance.
        /// </summary>
        private static volatile ApplicationPropertyManager instance;

        private ApplicationPropertyManager()
        { }

        public static ApplicationPropertyManager Instance
        {
            get
            {
                if (instance == null) {
                    lock (syncRoot) {
                        if (instance == null) {
                            instance = new ApplicationPropertyManager();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Static initializers run before the type's first use, so this lock object exists when
        /// Instance runs even though it is declared below.
        /// </summary>
        static object syncRoot = new Object();

        /// <summary>
        /// A missing key yields a new object rather than null, while a stored null comes back as
        /// null. Type checks such as the one in IsPropertyValueTrue treat either as "not bool".
        /// </summary>
        public object GetPropertyValue(string key)
        {
            if (IsPropertyPresent(key))
            {
                Application.Current.Properties.TryGetValue(key, out var value);
                return value;
            }
            return new object();
        }

        /// <summary>
        /// A missing key and a stored null both give an empty string. Any other value goes through
        /// ToString, so a stored true gives "True".
        /// </summary>
        public string GetPropertyValueString(string key)
        {
            if (IsPropertyPresent(key))
            {
                Application.Current.Properties.TryGetValue(key, out var value);
                if (value == null) return string.Empty;
                return value.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Overwrites any existing value. Unlike the readers, this does not check Properties for
        /// null.
        /// </summary>
        public void SetPropertyValue(string key, object value)
        {
            Application.Current.Properties[key] = value;
        }

        public void RemoveProperty(string key)
        {
            if (IsPropertyPresent(key))
            {
                Application.Current.Properties.Remove(key);
            }
        }

        public bool IsPropertyPresent(string key)
        {
            // A null Properties dictionary counts as absent, so reads return their defaults and
            // RemoveProperty does nothing.
            return Application.Current.Properties != null && Application.Current.Properties.ContainsKey(key);
        }

        /// <summary>
        /// Only a boxed bool counts. A stored string "true" or a missing key returns defaultValue.
        /// </summary>
        public bool IsPropertyValueTrue(string key, bool defaultValue = false)
        {
            object o = Instance.GetPropertyValue(key);
            if (o is bool)
            {
                var value = (bool)o;
                return value;
            }
            return defaultValue;
        }
    }
}
