/*
 * Downloads the role list and stores each distinct role id as an RUsers row with TypeNumber 1, so
 * roles sit in the same table as users. Load clears earlier role rows and role users, downloads
 * the RRole rows and then converts them through ConvertRolesToUsers. Callers share one lazily
 * created instance.
 */
using Realms;
using quaveTix.Core;
using quaveTix.iOS.Models.Users;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models;
using quaveTix.UI.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace quaveTix.Manager.data {
    public class RoleManager : RealmDataManager {
        #region Members

        public const string API_IDENTIFIER = "Admin_Role";
        public const string REQUEST_GET_ALL = "getAll";

        private static volatile RoleManager instance;
        private static object syncRoot = new object();

        #endregion

        #region Functions

        #region Constructor

        private RoleManager() {
        }

        #endregion

        #region Public methods

        public static RoleManager Instance
        {
            get {
                if (instance == null) {
                    lock (syncRoot) {
                        if (instance == null) {
                            instance = new RoleManager();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Starts as success, so when downloading is not permitted Load reports success and leaves
        /// the stored roles untouched. Old rows are removed before the request, so a failed
        /// download leaves no roles behind.
        /// </summary>
        public async Task<SamResponse> Load(bool initialDownload = false) {
            var samResponse = new SamResponse {
                Success = true
            };

            if (await this.IsDownloadPermitted()) {
                try {
                    this.ClearDatabaseEntries();

                    var parameters = new List<KeyValuePair<string, string>> {
                        new KeyValuePair<string, string>("action", REQUEST_GET_ALL)
                    };

                    samResponse = await RequestFactory.Create(RequestType.Default)
                                                      .SetIsInitialDownload(initialDownload)
                                                      .Download<RRole>(API_IDENTIFIER, parameters);

                    if (samResponse.Success) {
                        // Since iOS roles are not extending RUsers (like android) it is not possible to differ between iOS and Android
                        // --> this is the replacement
                        this.ConvertRolesToUsers();
                    }
                }
                catch (Exception e) {
                    Logger.WriteLine(e.Message);
                    samResponse.Success = false;
                    samResponse.Message = e.Message;
                }
            }

            return samResponse;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Removes only users with TypeNumber 1, which are the rows ConvertRolesToUsers creates,
        /// plus every RRole row; the user query is evaluated inside the write.
        /// </summary>
        public void ClearDatabaseEntries() {
            var realm = DBManager.GetInstance();
            var users = realm.All<RUsers>().Where(u => u.TypeNumber == 1);
            realm.Write(() => {
                if (users.Any()) {
                    realm.RemoveRange(users);
                }

                realm.RemoveAll<RRole>();
            });
        }

        // iOS specific
        private void ConvertRolesToUsers() {
            var realm = DBManager.GetInstance();
            // Materialized with ToList before the write and grouped by id, so several rows for one
            // role become a single user.
            var roles = realm.All<RRole>().ToList().GroupBy(r => r.id);
            realm.Write(() => {
                foreach (var group in roles) {
                    var user = new RUsers {
                        ObjectId = Guid.NewGuid().ToString(),
                        Id = group.Key,
                        Type = "role",
                        TypeNumber = 1
                    };

                    // The name comes from the last row in the group, and each row adds at most one
                    // module. Example: two rows with id 7 and modules "gbu" and "accident" give
                    // one user with Id 7 and modules RiskAssessment and IncidentManagement. Any
                    // other module value is skipped.
                    foreach (var item in group) {
                        var module = RRole.Module.None;
                        user.Name = item.title;
                        if (item.allowedInModule == "legaldb") {
                            module = RRole.Module.LegalDatabase;
                        }
                        else if (item.allowedInModule == "gbu") {
                            module = RRole.Module.RiskAssessment;
                        }
                        else if (item.allowedInModule == "accident") {
                            module = RRole.Module.IncidentManagement;
                        }

                        if (module != RRole.Module.None) {
                            user.RoleModules.Add((int) module);
                        }
                    }

                    // Inserted with update set to false under a fresh GUID ObjectId, after the
                    // earlier clear removed the previous role users.
                    realm.Add(user, false);
                }
            });
        }

        #endregion

        #endregion
    }
}
