/*
 * Downloads the inspection configuration into the local Realm store and reads it back, together
 * with its system part and maintenance types. After a successful download, RemoveUnlinkedEntries
 * deletes the system and inspection-type rows that the stored configuration no longer links to.
 * Every reader uses the first stored configuration. Load with loadRemote false makes no request
 * and only checks that a configuration exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.iOS.Models;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.UI.Helper;

namespace quaveTix.Core
{
    /// <summary>
    /// Downloads and keeps the inspection settings: check user rules, inspection and maintenance types.
    /// </summary>
    public class InspectionConfigurationManager : RealmDataManager
    {
        #region API
        public const string API_IDENTIFIER = "Inspection_Configuration";
        private const string ACTION_GET_ALL = "getAll";
        #endregion

        #region fields & ctor
        private static readonly object SyncRoot = new object();
        private static volatile InspectionConfigurationManager _instance;

        private InspectionConfigurationManager()
        {
        }

        public static InspectionConfigurationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                            _instance = new InspectionConfigurationManager();
                    }
                }

                return _instance;
            }
        }
        #endregion

        #region api methods

        public async Task<SamResponse> Load(bool loadRemote = true, bool initialDownload = false)
        {
            if (!loadRemote)
            {
                // Offline check only: success means a configuration is already stored.
                return new SamResponse { Success = GetConfiguration() != null, Message = string.Empty };
            }

            // This stays the result when IsDownloadPermitted returns false.
            var samResponse = GetNoConnectionResponse();

            if (await IsDownloadPermitted())
            {
                try
                {
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_GET_ALL)
                    };

                    samResponse = await RequestFactory.Create(RequestType.Default)
                        .SetIsInitialDownload(initialDownload)
                        .Download<RInspectionConfiguration>(API_IDENTIFIER, parameters);

                    if (samResponse.Success)
                    {
                        // Runs only after a successful download, so a failed request leaves the
                        // earlier system and type rows in place.
                        RemoveUnlinkedEntries();
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                    samResponse.Success = false;
                    samResponse.Message = ex.Message;
                }
            }

            return samResponse;
        }
        #endregion

        #region utilities

        public RInspectionConfiguration GetConfiguration()
        {
            // The ?. returns null when no database instance is available. When several
            // configurations are stored, only the first is used.
            return DBManager.GetInstance()?.All<RInspectionConfiguration>().FirstOrDefault();
        }

        public RInspectionConfigurationSystem GetSystemConfiguration()
        {
            return GetConfiguration()?.System;
        }

        public IEnumerable<string> GetMaintenanceTypes()
        {
            var configuration = GetConfiguration();
            // Returns a new list copied from the configuration, or an empty list when the
            // configuration or its types are missing.
            return configuration?.MaintenanceTypes?.ToList() ?? new List<string>();
        }

        private void RemoveUnlinkedEntries()
        {
            var realm = DBManager.GetInstance();
            var configuration = realm.All<RInspectionConfiguration>().FirstOrDefault();
            // With no configuration, systemObjectId is null and typeObjectIds is empty. Every
            // stored system with a non-null ObjectId and every inspection type then count as
            // unlinked and are removed.
            var systemObjectId = configuration?.System?.ObjectId;
            var typeObjectIds = configuration?.InspectionType?.Select(t => t.ObjectId).ToList() ?? new List<string>();

            var unlinkedSystems = realm.All<RInspectionConfigurationSystem>().ToList()
                .Where(s => s.ObjectId != systemObjectId)
                .ToList();
            // Example: if the configuration links types "a" and "b", a stored type "c" is unlinked
            // and deleted.
            var unlinkedTypes = realm.All<RInspectionConfigurationInspectionType>().ToList()
                .Where(t => !typeObjectIds.Contains(t.ObjectId))
                .ToList();

            // Skips opening a write transaction when there is nothing to delete.
            if (!unlinkedSystems.Any() && !unlinkedTypes.Any())
            {
                return;
            }

            realm.Write(() =>
            {
                foreach (var system in unlinkedSystems)
                {
                    realm.Remove(system);
                }

                foreach (var type in unlinkedTypes)
                {
                    realm.Remove(type);
                }
            });
        }
        #endregion
    }
}
