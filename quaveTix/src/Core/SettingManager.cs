/*
 * Reads and writes string settings stored as key/value RUserSetting rows in the local Realm
 * database, and names the keys used for license flags. The readers wrapped in try treat an empty
 * table, a missing key or any exception as their fallback value. So callers cannot tell those
 * cases apart from a stored value equal to the fallback. The boolean checks count a flag as set
 * only when its stored text is exactly "true".
 */
using System;
using System.Linq;
using Realms;
using quaveTix.UI.Helper;

namespace quaveTix.Core
{
    public static class SettingManager
    {
        public const string LICENSE_COCKPIT = "cockpitLicense";
        public const string LICENSE_SURVEY = "surveyLicense";
        public const string LICENSE_ACCIDENT = "accidentLicense";
        public const string LICENSE_TRAINING = "trainingLicense";
        public const string LICENSE_MEDICAL = "medicalLicense";
        public const string LICENSE_GBU = "gbuLicense";
        public const string LICENSE_INSPECTION = "inspectionLicense";
        public const string LICENSE_GATEKEEPER = "gatekeeperLicense";
        public const string LICENSE_SUGGESTION = "suggestionLicense";
        public const string LICENSE_LEGAL_DB = "legaldbLicense";
        public const string LICENSE_SYS = "sysLicense";
        public const string HAS_ACCESS_TO_SYS_CONFIG = "hasAccessToSysConfig";
        public const string LICENSE_VOTE = "voteLicense";

        /**
         * Query user settings value by a given key
         */
        public static string GetValue(string key, string defaultValue = "false")
        {
            try
            {
                using (var realm = DBManager.GetInstance())
                {
                    // When the table has rows but none for key, First throws and the catch returns
                    // defaultValue, the same result as an empty table; the default itself is the
                    // string "false".
                    if (realm.All<RUserSetting>().Any())
                    {
                        RUserSetting rUserSetting = realm.All<RUserSetting>().First(s => s.Key == key);
                        return rUserSetting.Value;
                    }

                    return defaultValue;
                }
            }
            catch (Exception exception)
            {
                Logger.WriteLine(exception.Message ?? "");
                return defaultValue;
            }
        }

        public static string GetRole()
        {
            try
            {
                using (var realm = DBManager.GetInstance())
                {
                    if (realm.All<RUserSetting>().Any())
                    {
                        RUserSetting rUserSetting = realm.All<RUserSetting>().First(s => s.Key == "role");
                        return rUserSetting.Value;
                    }

                    // "user" is also returned when the role key is absent or reading fails,
                    // through the catch.
                    return "user";
                }
            }
            catch (Exception exception)
            {
                Logger.WriteLine(exception.Message ?? "");
                return "user";
            }
        }

        /// <summary>
        /// Returns true if hasAccessToSysConfig = true, otherwise false
        /// </summary>
        /// <returns></returns>
        public static bool HasAccessToSysConfig()
        {
            try
            {
                using (var realm = DBManager.GetInstance())
                {
                    if (!realm.All<RUserSetting>().Any())
                    {
                        return false;
                    }

                    string hasAccessToSysConfig = realm.All<RUserSetting>().First(s => s.Key == HAS_ACCESS_TO_SYS_CONFIG)
                       .Value;
                    // The comparison is case-sensitive, so a stored "True" gives false.
                    return !string.IsNullOrWhiteSpace(hasAccessToSysConfig) && hasAccessToSysConfig.Equals("true");
                }
            }
            catch (Exception exception)
            {
                Logger.WriteLine(exception.Message ?? "");
                return false;
            }
        }

        public static bool IsSuperUser()
        {
            try
            {
                using (var realm = DBManager.GetInstance())
                {
                    if (!realm.All<RUserSetting>().Any())
                    {
                        return false;
                    }

                    // Same pattern as HasAccessToSysConfig, for the key "isSuperUser".
                    string isSuperUser = realm.All<RUserSetting>().First(s => s.Key == "isSuperUser").Value;
                    return !string.IsNullOrWhiteSpace(isSuperUser) && isSuperUser.Equals("true");
                }
            }
            catch (Exception exception)
            {
                Logger.WriteLine(exception.Message ?? "");
                return false;
            }
        }

        public static void SetValue(string key, string value)
        {
            try
            {
                // Updates the existing row for key. If First finds none it throws, and the catch
                // inserts a new row with a fresh GUID as ObjectId. Any other exception in the
                // update path also ends in that insert.
                var rUserSetting = DBManager.GetInstance().All<RUserSetting>().First(s => s.Key == key);
                using (Transaction transaction = DBManager.GetInstance().BeginWrite())
                {
                    rUserSetting.Value = value;
                    transaction.Commit();
                }
            }
            catch (Exception exception)
            {
                Logger.WriteLine(exception.Message ?? "");
                var realm = DBManager.GetInstance();
                realm.Write(() =>
                {
                    var userSetting = new RUserSetting
                    {
                        ObjectId = Guid.NewGuid().ToString(),
                        Key = key,
                        Value = value,
                    };
                    realm.Add(userSetting, true);
                });
            }
        }

        public static bool HasVoteLicense()
        {
            // Has no try: FirstOrDefault returns null for a missing row, which gives false.
            RUserSetting rUserSetting = DBManager.GetInstance().All<RUserSetting>().FirstOrDefault(s => s.Key == LICENSE_VOTE);
            return rUserSetting != null && rUserSetting.Value == "true";
        }
    }
}
