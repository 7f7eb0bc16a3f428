using System;
using System.Linq;
using System.Threading;
using Realms;
using quaveTix.Core;
using quaveTix.Models;

namespace quaveTix.Manager.data
{
    /// <summary>
    /// Stores one dashboard settings record and creates it with defaults on first access.
    /// </summary>
    public class DashboardSettingsManager
    {
        public const int MAX_DASHBOARD_ITEM_COUNT = 50;
        public const int DEFAULT_DISPLAY_MODE_MODULE_SORT = 0;
        public const int DEFAULT_DISPLAY_MODE_DATE_SORT = 1;
        public const int SHORT_DESCRIPTION_LENGTH = 2;
        public const int LONG_DESCRIPTION_LENGTH = 5;

        //creates dashboardSettings-entity in background-thread
        private static RDashboardSettings Create()
        {
            // Defaults: module sort, short description text, and the maximum of 50 items.
            var settings = new RDashboardSettings
            {
                objectId = Guid.NewGuid().ToString(),
                LongDashboardDescriptionText = false,
                DefaultDashboardView = DEFAULT_DISPLAY_MODE_MODULE_SORT,
                DashboardItemCount = MAX_DASHBOARD_ITEM_COUNT,
            };
            // The insert runs on a new thread with its own Realm; the caller waits for it and
            // gets the stored record from its own Realm.
            var thread = new Thread(() => {
                Realm realm = DBManager.GetInstance();
                realm.Write(() => {
                    realm.Add(settings, update: false);
                });
            });
            thread.Start();
            thread.Join();
            var callerRealm = DBManager.GetInstance();
            callerRealm.Refresh();
            return callerRealm.All<RDashboardSettings>().First();
        }

        /// <summary>
        /// First calls made at the same time from different threads may each create a settings record
        /// with a new id.
        /// </summary>
        public static RDashboardSettings Get()
        {
            var settings = DBManager.GetInstance().All<RDashboardSettings>().FirstOrDefault();
            if (settings == null)
            {
                settings = Create();
            }
            return settings;
        }

        public static void UpdateTextLength(bool longText = false)
        {
            var settings = Get();
            // Writes on the calling thread's Realm, so settings must be an object managed by that
            // Realm, as Get returns.
            DBManager.GetInstance().Write(() => {
                settings.LongDashboardDescriptionText = longText;
            });
        }

        public static void UpdateCustomDashboardMode(bool customModeOn = false)
        {
            var settings = Get();
            DBManager.GetInstance().Write(() => {
                settings.CustomDashboardModeOn = customModeOn;
            });
        }

        public static void UpdateDashbordItemCount(int amount = 0)
        {
            var settings = Get();
            DBManager.GetInstance().Write(() => {
                settings.DashboardItemCount = amount;
            });
        }
        
        public static void UpdateDashbordDateSortOder(bool descending = false)
        {
            var settings = Get();
            DBManager.GetInstance().Write(() => {
                settings.DashboardDateSortDescending = descending;
            });
        }
    }
}
