using System;
using System.Linq;
using quaveTix.Helper;
using quaveTix.UI.Helper;

namespace quaveTix.Core
{
    /// <summary>
    /// A small key/value store for values of the device itself (not of the user), such as the app
    /// version remembered at the last start. Each value is one RLocalSetting row in the app
    /// database, so it goes when the database is deleted or wiped (DBManager.Reset, DBManager.Logout).
    /// </summary>
    public class LocalSettingManager
    {
        /// <summary>
        /// The stored value of the key, or defaultValue when the key is not stored or the database
        /// cannot be read.
        /// </summary>
        public string GetLocalValue(string key, string defaultValue)
        {
            try
            {
                var setting = FindSetting(DBManager.GetInstance(), key);
                return setting != null ? setting.value : defaultValue;
            }
            catch (Exception e)
            {
                Logger.WriteLine($"GetLocalValue({key}): {e.Message}");
                return defaultValue;
            }
        }

        /// <summary>
        /// Stores the value under the key, replacing an earlier one. Errors are logged and the
        /// value is then not stored.
        /// </summary>
        public void SetLocalValue(string key, string value)
        {
            try
            {
                var realm = DBManager.GetInstance();
                if (realm == null)
                {
                    Logger.WriteLine($"SetLocalValue({key}): no database");
                    return;
                }

                realm.Write(() =>
                {
                    var setting = FindSetting(realm, key);
                    if (setting == null)
                    {
                        realm.Add(new RLocalSetting
                        {
                            objectId = Guid.NewGuid().ToString(),
                            key = key,
                            value = value,
                            ptaEffective = DateFormatter.GetPtaEffectiveTime()
                        });
                    }
                    else
                    {
                        setting.value = value;
                        setting.ptaEffective = DateFormatter.GetPtaEffectiveTime();
                    }
                });
            }
            catch (Exception e)
            {
                Logger.WriteLine($"SetLocalValue({key}): {e.Message}");
            }
        }

        private static RLocalSetting FindSetting(Realms.Realm realm, string key)
        {
            return realm?.All<RLocalSetting>().FirstOrDefault(s => s.key == key);
        }
    }
}
