using System;
using System.Linq;
using System.Reflection;
using quaveTix.Models;
using quaveTix.UI.Helper;
using Realms;

namespace quaveTix.Core
{
    /// <summary>
    /// Diagnostics: writes the content of Realm tables to the log. Nothing here changes data, and
    /// a failure is logged, never thrown.
    /// </summary>
    public class DBHelper
    {
        private static readonly object SyncRoot = new object();
        private static volatile DBHelper _instance;

        private DBHelper()
        {
        }

        public static DBHelper Instance()
        {
            if (_instance == null)
            {
                lock (SyncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new DBHelper();
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// Logs the recorded download times.
        /// </summary>
        public void PrintRDownloadInfo()
        {
            Print<RDownloadInfo>(true);
        }

        /// <summary>
        /// Logs the number of stored checkup overviews, and each entry when printDetails is true.
        /// </summary>
        public void PrintRArbMedCheckupOverview(bool printDetails)
        {
            Print<RArbMedCheckupOverview>(printDetails);
        }

        private static void Print<T>(bool printDetails) where T : RealmObject
        {
            var name = typeof(T).Name;
            try
            {
                var realm = DBManager.GetInstance();
                if (realm == null)
                {
                    Logger.WriteLine($"{name}: no database");
                    return;
                }

                var entries = realm.All<T>().ToList();
                Logger.WriteLine($"{name}: {entries.Count} entries");

                if (!printDetails)
                {
                    return;
                }

                foreach (var entry in entries)
                {
                    Logger.WriteLine($"{name} {{ {Describe(entry)} }}");
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine($"{name}: {e.Message}");
            }
        }

        /// <summary>
        /// "Name=value" for each public property the model class itself declares.
        /// </summary>
        private static string Describe(object entry)
        {
            var properties = entry.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0);

            return string.Join(", ", properties.Select(p =>
            {
                try
                {
                    return $"{p.Name}={p.GetValue(entry)}";
                }
                catch (Exception e)
                {
                    return $"{p.Name}=<{e.GetType().Name}>";
                }
            }));
        }
    }
}
