/*
 * Reads and updates the user data held in the local Realm from DBManager.GetInstance(). The first
 * RUser record is treated as the signed-in account, holding its name, token, URL and role. RUsers
 * records are the selectable people and roles, told apart by TypeNumber: 0 for users and 1 for
 * roles. The stored RUserConfiguration is copied into flat RUserConfigurationFilter rows keyed by
 * UserSetting ordinal, and GetUserSetting reads those rows. Until SetupUserConfiguration has
 * written them, every setting reads as true. Most searches, unless all users are allowed, keep
 * only users whose Path contains an id from the configuration's nodeTree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quaveTix.Core;
using Realms;
using Realms.Exceptions;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json;
using System.Net.Http;
using quaveTix.UI.Helper;
using quaveTix.Helper;
using Xamarin.Forms.Internals;
using System.Net.Http.Headers;
using quaveTix.Models;
using quaveTix.Manager.Api;
using quaveTix.Manager;
using quaveTix.Manager.data;
using quaveTix.iOS.Models.Users;

namespace quaveTix.Core
{
    public class UserManager : RealmDataManager
    {
        public enum UserTag
        {
            All = 0,
            Restricted = 1
        }

        /// <summary>
        /// Flag values are compared as whole numbers against RUsers.TypeNumber, so a combined value
        /// such as Role | External (3) matches only records stored with type 3.
        /// </summary>
        [Flags]
        public enum UserType
        {
            Internal = 0,
            Role = 1 << 0,
            External = 1 << 1
        }

        /// <summary>
        /// The ordinals 0 to 9 are the type numbers written by the two setup methods below, so
        /// reordering or inserting members makes GetUserSetting read the wrong filter.
        /// </summary>
        public enum UserSetting
        {
            AccidentQuickEntryUserTreeOwnHierarchySearch,
            AccidentQuickEntryUserTreeOwnHierarchy,
            AccidentInfoAllEmployee,
            AccidentWitnessAllEmployee,
            AccidentWitnessTree,
            AccidentFirstAiderAllEmployee,
            AccidentFirstAiderTree,
            SuggestionOrgTree,
            MeasureUserSelectionUserOwn,
            MeasureUserTreeSelectionUserOwn
        }

        /// <summary>
        /// Looks up the first filter whose type equals the setting's ordinal. A missing row yields
        /// true, so a setting the setup never wrote counts as enabled.
        /// </summary>
        public static bool GetUserSetting(UserSetting userSetting)
        {
            int filterType = (int)userSetting;
            var rUserConfigurationFilter = DBManager.GetInstance().All<RUserConfigurationFilter>().FirstOrDefault(f => f.type == filterType);

            if (rUserConfigurationFilter == null)
            {
                // setting default to true
                return true;
            }

            return rUserConfigurationFilter.enabled;
        }

        /// <summary>
        /// If anything throws while copying the server configuration, for example a null nested
        /// section such as accident or measure, the message is logged and the default filters are
        /// written instead.
        /// </summary>
        public static void SetupUserConfiguration()
        {
            try
            {
                SetupUserConfigurationSettings();
            }
            catch (Exception e)
            {
                Logger.WriteLine(e.Message);
                SetupDefaultUserConfigurationSettings();
            }            
        }

        private static void SetupUserConfigurationSettings()
        {
            Realm realm = DBManager.GetInstance();
            var userConfiguration = realm.All<RUserConfiguration>().FirstOrDefault();

            // With no stored configuration, or one without a configuration body, there is nothing
            // to copy, so the defaults are used.
            if (userConfiguration == null ||
               (userConfiguration != null && userConfiguration.configuration == null))
            {
                SetupDefaultUserConfigurationSettings();
                return;
            }

            // The old filters are removed and all ten new rows are added inside one write
            // transaction. Readers therefore see either the previous set or the complete new one,
            // and no filter type appears twice.
            realm.Write(() =>
            {
                realm.RemoveAll<RUserConfigurationFilter>();

                realm.Add(new RUserConfigurationFilter(     // 0
                    0,
                    userConfiguration.configuration.accident.fastEntry.userTreeOwnHierarchySearch
                ));

                realm.Add(new RUserConfigurationFilter(     // 1
                    1,
                    userConfiguration.configuration.accident.fastEntry.userTreeOwnHierarchy
                ));

                realm.Add(new RUserConfigurationFilter(     // 2
                    2,
                    userConfiguration.configuration.accident.show.infoAllEmployee
                ));

                realm.Add(new RUserConfigurationFilter(     // 3
                    3,
                    userConfiguration.configuration.accident.show.witnessAllEmployee
                ));

                realm.Add(new RUserConfigurationFilter(     // 4
                    4,
                    userConfiguration.configuration.accident.show.witnessTree
                ));

                realm.Add(new RUserConfigurationFilter(     // 5
                    5,
                    userConfiguration.configuration.accident.show.firstAiderAllEmployee
                ));

                realm.Add(new RUserConfigurationFilter(     // 6
                    6,
                    userConfiguration.configuration.accident.show.firstAiderTree
                ));

                realm.Add(new RUserConfigurationFilter(     // 7
                    7,
                    userConfiguration.configuration.suggestion.show.orgTree
                ));

                realm.Add(new RUserConfigurationFilter(     // 8
                    8,
                    userConfiguration.configuration.measure.userSelectionUserOwn
                ));

                realm.Add(new RUserConfigurationFilter(     // 9
                    9,
                    userConfiguration.configuration.measure.userTreeSelectionUserOwn
                ));
            });
        }

        /// <summary>
        /// sets filters to their default settings if nothing comes from server
        /// </summary>
        private static void SetupDefaultUserConfigurationSettings()
        {
            Realm realm = DBManager.GetInstance();
            realm.Write(() =>
            {
                realm.RemoveAll<RUserConfigurationFilter>();

                // Type 1 (AccidentQuickEntryUserTreeOwnHierarchy) is deliberately absent here, so
                // GetUserSetting falls through to its default and reports it as true.
                realm.Add(new RUserConfigurationFilter(0, false));
                realm.Add(new RUserConfigurationFilter(2, true));
                realm.Add(new RUserConfigurationFilter(3, true));
                realm.Add(new RUserConfigurationFilter(4, false));
                realm.Add(new RUserConfigurationFilter(5, false));
                realm.Add(new RUserConfigurationFilter(6, false));
                realm.Add(new RUserConfigurationFilter(7, false));
                realm.Add(new RUserConfigurationFilter(8, false));
                realm.Add(new RUserConfigurationFilter(9, false));
            });
        }

        /// <summary>
        /// Joins first and last name with a space. Example: FirstName "Ana" and LastName "Ruiz"
        /// give "Ana Ruiz". With no user, or on any exception, it returns an empty string rather
        /// than null.
        /// </summary>
        public string GetUsername()
        {
            try
            {
                var user = GetUser();
                if (user != null)
                {
                    return user.FirstName + " " + user.LastName;
                }
                return "";
            }
            catch (RealmException e)
            {
                Console.WriteLine("UserManager.GetUsername() " + e);
                return "";
            }
            catch (Exception e)
            {
                Console.WriteLine("UserManager.GetUsername() " + e);
                return "";
            }
        }

        /// <summary>
        /// Exceptions are logged and turned into null, so callers must handle null both when no
        /// user is stored and when the query fails.
        /// </summary>
        public RUser GetUser()
        {
            try
            {
                return DBManager.GetInstance().All<RUser>().FirstOrDefault();
            }
            catch (Exception e)
            {
                Console.WriteLine("UserManager.GetUser() " + e);
                return null;
            }
        }

        public RUsers GetUserById(int id, UserType userType = UserType.Internal)
        {
            // Both Id and TypeNumber must match, because the same Id can belong to an internal
            // user and to a role.
            return DBManager.GetInstance().All<RUsers>().FirstOrDefault(u => u.Id == id && u.TypeNumber == (int)userType);
        }



        /// <summary>
        /// The nodeTree restriction applies only when enableAllUsers is false and the configuration
        /// has at least one node. A missing configuration or an empty tree falls through to the
        /// unrestricted query below. Only users (TypeNumber 0) that were picked at least once are
        /// returned, highest SearchSelectionCount first, at most amount of them.
        /// </summary>
        public IEnumerable<RUsers> GetMostSearchedUsers(int amount, bool enableAllUsers)
        {
            if (!enableAllUsers)
            {
                Realm realm = DBManager.GetInstance();
                var configuration = realm.All<RUserConfiguration>().FirstOrDefault();

                if (configuration?.nodeTree != null && configuration.nodeTree.Any())
                {
                    // AsEnumerable moves filtering into memory, because the lambda with a loop
                    // over nodeTree cannot be run as a Realm query. Each user is checked against
                    // every node until one matches.
                    return realm.All<RUsers>().AsEnumerable()
                        .Where(user =>
                        {
                            foreach (var node in configuration.nodeTree)
                            {
                                if (user.Path.Contains(node.id))
                                {
                                    return true;
                                }
                            }
                            return false;
                        })
                        .Where(u => u.TypeNumber == 0 && u.SearchSelectionCount > 0)
                            .OrderByDescending(u => u.SearchSelectionCount)
                            .ToList()
                            .Take(amount);
                }                
            }

            // Realm applies the Where and OrderByDescending, and ToList materializes all matches
            // before Take keeps the first amount.
            return DBManager.GetInstance().All<RUsers>()
                    .Where(u => u.TypeNumber == 0 && u.SearchSelectionCount > 0)
                        .OrderByDescending(u => u.SearchSelectionCount)
                        .ToList()
                        .Take(amount);
        }

        /// <summary>
        /// Keeps roles (TypeNumber 0 is excluded, only 1 passes) that were picked at least once and
        /// whose RoleModules holds the module's numeric value, ordered by how often they were
        /// picked.
        /// </summary>
        public IEnumerable<RUsers> GetMostSearchedRoles(int amount, RRole.Module module)
        {
            return DBManager.GetInstance().All<RUsers>().AsEnumerable()
                .Where(user => user.TypeNumber == 1 && user.SearchSelectionCount > 0 && user.RoleModules.Contains((int)module))
                    .OrderByDescending(u => u.SearchSelectionCount)
                    .ToList()
                    .Take(amount);
        }

        /// <summary>
        /// Null is ignored. The count stops at Int32.MaxValue, so the increment cannot overflow
        /// into a negative value and reverse the ordering in GetMostSearchedUsers.
        /// </summary>
        public void UpdateUserSelectionCount(RUsers user)
        {
            if (user != null) 
            {
                Realm realm = DBManager.GetInstance();

                if (user.SearchSelectionCount < Int32.MaxValue)
                {
                    using (var transaction = realm.BeginWrite())
                    {
                        user.SearchSelectionCount++;
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Returns a live Realm query sorted by Name, so results reflect later changes to the
        /// database.
        /// </summary>
        public IQueryable<RUsers> GetUsersByOrganisation(string organisationId)
        {
            Realm realm = DBManager.GetInstance();
            return realm.All<RUsers>().Where(u => u.Oid.Equals(organisationId)).OrderBy(u => u.Name);
        }

        public bool AreUsersPresentInOrganisation(string organisationId)
        {
            Realm realm = DBManager.GetInstance();
            return realm.All<RUsers>().Any(u => u.Oid.Equals(organisationId));
        }

        /// <summary>
        /// All work happens synchronously, and the returned task is already completed. Unlike
        /// GetMostSearchedUsers, a restricted search with no configuration or an empty nodeTree
        /// returns an empty list. Matching is case-insensitive because both FullName and searchText
        /// are lowercased.
        /// </summary>
        public Task<List<RUsers>> FindUsersAsync(string searchText, bool enableAllUsers)
        {
            var UserSearchByNameTask = new TaskCompletionSource<List<RUsers>>();
            Realm realm = DBManager.GetInstance();

            // A null searchText throws here before any query runs.
            searchText = searchText.ToLower();


            if (!enableAllUsers) {
                var userConfig = realm.All<RUserConfiguration>().FirstOrDefault();
                if (userConfig != null && userConfig.nodeTree != null && userConfig.nodeTree.Any())
                {
                    var users = realm.All<RUsers>().AsEnumerable()
                        .Where(user =>
                        {
                            foreach (var node in userConfig.nodeTree)
                            {
                                if (user.Path.Contains(node.id))
                                {
                                    return true;
                                }
                            }
                            return false;
                        })
                        .Where(user => user.TypeNumber == 0 && user.FullName.ToLower().Contains(searchText));

                    UserSearchByNameTask.SetResult(users.ToList());
                }
                else
                {
                    UserSearchByNameTask.SetResult(new List<RUsers>());
                }
                
            } else {
            
                var search = realm.All<RUsers>().AsEnumerable()
                    .Where(user => user.TypeNumber == 0 && user.FullName.ToLower().Contains(searchText));

                UserSearchByNameTask.SetResult(search.ToList());
            }

            return UserSearchByNameTask.Task;
        }

        /// <summary>
        /// Runs synchronously like FindUsersAsync, but matches roles (TypeNumber 1) of the given
        /// module by Name rather than FullName.
        /// </summary>
        public Task<List<RUsers>> FindRolesAsync(string searchText, RRole.Module module)
        {
            var RoleSearchByNameTask = new TaskCompletionSource<List<RUsers>>();
            Realm realm = DBManager.GetInstance();

            searchText = searchText.ToLower();

            var search = realm.All<RUsers>().AsEnumerable()
                .Where(user => user.TypeNumber == 1 && user.RoleModules.Contains((int)module) && user.Name.ToLower().Contains(searchText));

            RoleSearchByNameTask.SetResult(search.ToList());
            return RoleSearchByNameTask.Task;
        }

        /// <summary>
        /// Unlike FindUsersAsync this has no TypeNumber filter, so roles whose FullName matches are
        /// returned too. A restricted search with no nodeTree returns the empty starting sequence.
        /// </summary>
        public List<RUsers> FindUsers(string searchText, bool enableAllUsers)
        {            
            Realm realm = DBManager.GetInstance();

            searchText = searchText.ToLower();


            IEnumerable<RUsers> result = Enumerable.Empty < RUsers>();
            if (!enableAllUsers)
            {
                var userConfig = realm.All<RUserConfiguration>().FirstOrDefault();

                if (userConfig != null && userConfig.nodeTree != null && userConfig.nodeTree.Any())
                {
                    result = realm.All<RUsers>().AsEnumerable()
                        .Where(user =>
                        {
                            for (int i = 0; i < userConfig.nodeTree.Count; i++)
                            {
                                if (user.Path.Contains(userConfig.nodeTree[i].id))
                                {
                                    return true;
                                }
                            }
                            return false;
                        })
                        .Where(user => user.FullName.ToLower().Contains(searchText));
                }

            }
            else
            {
                result = realm.All<RUsers>().AsEnumerable()
                    .Where(user => user.FullName.ToLower().Contains(searchText));
            }
            return result.ToList();
        }

        /// <summary>
        /// Without a stored user nothing is written, including the application property. Otherwise
        /// the token is saved in Realm and mirrored to the "AP_Token" property.
        /// </summary>
        public void UpdateUserToken(string token)
        {
            RUser user = GetUser();

            if (user == null)
            {
                return;
            }

            DBManager.GetInstance().Write(() =>
            {
                user.Token = token;
            });

            ApplicationPropertyManager.Instance.SetPropertyValue("AP_Token", token);
        }

        /// <summary>
        /// check if user and token exists
        /// </summary>
        public static bool IsLoggedIn()
        {
            RUser user;
            user = DBManager.GetInstance().All<RUser>().FirstOrDefault();
            // A token made only of whitespace counts as not logged in.
            return user != null && !string.IsNullOrWhiteSpace(user.Token);
        }

        public static string GetUrl()
        {
            return DBManager.GetInstance().All<RUser>().FirstOrDefault()?.Url;
        }

        /// <summary>
        /// Returns null when no user or no URL is stored. A stored value that is not an absolute
        /// URI makes the Uri constructor throw.
        /// </summary>
        public static Uri GetCurrentUri()
        {
            string url = GetUrl();
            return url != null ? new Uri(url) : null;
        }

        /// <summary>
        /// The task is already complete when returned. With onlyAllowedOrganisations and no
        /// nodeTree the result is empty. The nodeTree filter is lazy and runs each time the caller
        /// enumerates the result.
        /// </summary>
        public static async Task<IEnumerable<RUsers>> GetAllUsers(bool onlyAllowedOrganisations = false)
        {
            var UserCompletion = new TaskCompletionSource<IEnumerable<RUsers>>();
            Realm realm = DBManager.GetInstance();
            var queriedUsers = Enumerable.Empty<RUsers>().AsEnumerable();

            if (onlyAllowedOrganisations)
            {
                var userConfig = realm.All<RUserConfiguration>().FirstOrDefault();
                if (userConfig != null && userConfig.nodeTree != null && userConfig.nodeTree.Any())
                {
                    queriedUsers = realm.All<RUsers>().AsEnumerable()
                        .Where(user =>
                        {
                            foreach (var node in userConfig.nodeTree)
                            {
                                if (user.Path.Contains(node.id))
                                {
                                    return true;
                                }
                            }
                            return false;
                        })
                        .AsEnumerable();
                }
            }
            else
            {
                queriedUsers = realm.All<RUsers>().AsEnumerable();
            }

            UserCompletion.SetResult(queriedUsers);

            return await UserCompletion.Task;
        }

        public static bool MayCreateSafetyPassForOtherUser()
        {
            RUser user = DBManager.GetInstance().All<RUser>().FirstOrDefault();
            // The role must equal "admin" or "all" exactly, case included.
            return user != null && (user.Role == "admin" || user.Role == "all");
        }

        /// <summary>
        /// Clears selection and resets the border colour on every RUsers record in one write,
        /// returning the whole list to its unselected look.
        /// </summary>
        public static void ResetUserListState()
        {
            Realm realm = DBManager.GetInstance();
            var users = realm.All<RUsers>();

            realm.Write(() =>
            {
                foreach (RUsers user in users)
                {
                    user.IsSelected = false;
                    user.FrameBorderColor = Colors.SAM_COMPLEMENT_HEX;
                }
            });
        }

        public static IEnumerable<string> GetObjectIdsOfSelectedUsers()
        {
            // ToList fixes the set of selected users when it runs, and Select then maps them to
            // ObjectId lazily as the result is enumerated.
            return DBManager.GetInstance().All<RUsers>()
                .Where(u => u.IsSelected)
                .ToList()
                .AsEnumerable()
                .Select(u => u.ObjectId);
        }

    }
}
