/*
 * Serves the organisation tree cached in Realm as ROrganisation rows, reached through one lazily
 * created shared instance. Load downloads the full tree when remote loading is requested and
 * permitted, without clearing the stored rows first. The query methods read the cache by id, by
 * parent id, or by the integer path each row carries. For custom survey relations, root elements
 * are picked from a given list and their nearest descendants are found from path entries.
 * IsSubOrgsIconVisible is then written on the returned rows.
 */
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models;
using quaveTix.Models.survey;
using quaveTix.UI.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace quaveTix.Manager.data
{
    public class OrganisationTreeManager : RealmDataManager
    {
        private static readonly string API_IDENTIFIER = "Organisation_Tree";
        public static readonly string ROOT_ID = "1";

        private static volatile OrganisationTreeManager _instance;
        private static readonly object SyncRoot = new object();

        private OrganisationTreeManager() { }

        public static OrganisationTreeManager Instance
        {
            get
            {
                if (_instance != null) return _instance;
                lock (SyncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new OrganisationTreeManager();
                    }
                }
                return _instance;
            }
        }

        public async Task<SamResponse> Load(bool loadRemote = true, bool initialDownload = false)
        {
            SamResponse Response = new SamResponse();

            try
            {
                // With loadRemote false, or when downloading is not permitted, the fresh response
                // is returned without any request being made.
                if (loadRemote && await IsDownloadPermitted())
                {
                    List<KeyValuePair<string, string>> requestParams = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string,string>("action", "getAll")
                    };

                    Response = await RequestFactory.Create(RequestType.Default)
                        .SetIsInitialDownload(initialDownload)
                        .Download<ROrganisation>(API_IDENTIFIER, requestParams);
                }
            }catch(Exception e)
            {
                Response.Success = false;
                Response.Message = e.Message;
            }

            return Response;
        }

        public IQueryable<ROrganisation> GetOrganisations(string parentId)
        {
            return DBManager.GetInstance().All<ROrganisation>()
                .Where(o => o.oParentId.Equals(parentId))
                .OrderBy(o => o.oName);
        }

        public IQueryable<ROrganisation> GetOrganisations()
        {
            return DBManager.GetInstance().All<ROrganisation>()
                .OrderBy(o => o.oName);
        }

        /// <summary>
        /// Uses the literal "1", the same value as ROOT_ID, so top-level organisations are those
        /// whose parent is the root id.
        /// </summary>
        public List<ROrganisation> GetRootOrganisations()
        {
            return DBManager.GetInstance().All<ROrganisation>()
                .Where(o => o.oParentId == "1").ToList();
        }

        public ROrganisation GetOrganisation(string id)
        {
            return DBManager.GetInstance().All<ROrganisation>()
                .Where(o => o.oId == id).FirstOrDefault();
        }

        public List<ROrganisation> GetAll()
        {
            return DBManager.GetInstance().All<ROrganisation>().ToList();
        }

        public string GetOrganisationFullPath(string id)
        {
            var organisation = GetOrganisation(id);
            // Example: C under B under A under the root gives "A/B/C". The root's own name is
            // never included, and an id missing from the cache gives an empty string.
            if (organisation != null)
            {
                var fullPath = organisation.oName;
                var parent = GetOrganisation(organisation.oParentId);
                if (parent != null)
                {
                    // The loop stops at ROOT_ID or at the first ancestor missing from the cache.
                    while (parent != null && !parent.oId.Equals(ROOT_ID))
                    {
                        fullPath = parent.oName + "/" + fullPath;
                        parent = GetOrganisation(parent.oParentId);
                    }
                }
                return fullPath;
            }
            else return string.Empty;
        }

        public IList<ROrganisation> GetOrganisationsByRelation(IList<RSurveyAdhocRelation> surveyRelations)
        {
            // All rows are loaded once and matched in memory. The result follows the order of
            // surveyRelations, skips targets not in the cache, and repeats an organisation whose
            // id appears in several relations.
            var organisationsFromDb = DBManager.GetInstance().All<ROrganisation>().ToList();
            var organisations = new List<ROrganisation>();
            foreach (var relation in surveyRelations)
            {
                ROrganisation o = organisationsFromDb.FirstOrDefault(organisation => organisation.oId == relation.targetAreaId.ToString());
                if (o != null)
                    organisations.Add(o);
            }
            return organisations;
        }

        public List<int> GetOrganisationIds()
        {
            // Rows are materialised before parsing so TryParse runs in memory; ids that are not
            // integers map to -1 and are dropped.
            return DBManager.GetInstance().All<ROrganisation>()
                .ToList()
                .Select(o =>
                    int.TryParse(o.oId, out int tmpId) ? tmpId : -1)
                .Where(o => o != -1)
                .ToList();
        }

        /// <summary>
        /// An organisation counts as a root unless its path contains the integer id of some
        /// organisation in the list at a position other than the first. Example: a path of [1, 5]
        /// with id 5 listed is dropped; a path of [1], or a null or empty path, is kept.
        /// </summary>
        public List<ROrganisation> GetOrganisationRootElementsByCustomSurveyOrgRelations(List<ROrganisation> organisations)
        {
            List<ROrganisation> rootElements = new List<ROrganisation>();
            foreach (var org in organisations)
            {
                bool contains = false;

                foreach (var organisation in organisations)
                {
                    if (Int32.TryParse(organisation.oId, out int orgId)
                        && (org.path != null)
                        && (org.path.Any())
                        && org.path.Contains(orgId) && org.path[0] != orgId)
                    {
                        contains = true;
                        break;
                    }
                }

                if (!contains)
                {
                    rootElements.Add(org);
                }
            }
            return rootElements;
        }

        /// <summary>
        /// Descendants are the other listed organisations whose path contains the root's id
        /// anywhere but in the first entry. Only those whose second path entry equals the smallest
        /// second entry among them are returned, after their sub-org flags are set. Example: paths
        /// [1, 4, 7], [1, 3, 8] and [1, 3] give a minimum of 3, so the last two are returned.
        /// </summary>
        public async Task<List<ROrganisation>> GetCustomSubOrgElements(ROrganisation rootElement, List<ROrganisation> specificOrganisations)
        {
            var resultTask = new TaskCompletionSource<List<ROrganisation>>();
            var orgsAtRoot = new List<ROrganisation>();
            // An id that is not an integer completes the task with an exception, which the await
            // rethrows to the caller.
            if (!Int32.TryParse(rootElement.oId, out int rootElementId))
            {
                resultTask.SetException(new Exception("Could not parse id to int"));
                return await resultTask.Task;
            }
            foreach (var organisation in specificOrganisations)
            {
                if ((organisation.oId != rootElement.oId)
                && (organisation.path != null)
                && (organisation.path.Any())
                && organisation.path.Contains(rootElementId)
                && organisation.path[0] != rootElementId)
                    orgsAtRoot.Add(organisation);
            }
            // With no descendant having a path of two or more entries, the default value is used
            // and the list below stays empty.
            var lowestIdAtSecondPath
                = orgsAtRoot.Where(subElement => subElement.path != null && subElement.path.Count >= 2)
                .Select(subElement => subElement.path[1])
                .DefaultIfEmpty()
                .Min();
            var returnList
                = orgsAtRoot.Where(element => element.path != null && element.path.Count >= 2 && element.path[1] == lowestIdAtSecondPath)
                .ToList();

            CheckSubOrgsForCustomSurveyOrgRelations(returnList, specificOrganisations);
            // The TaskCompletionSource is already completed here, so the method finishes without
            // yielding.
            resultTask.SetResult(returnList);
            return await resultTask.Task;
        }

        /// <summary>
        /// Each element of root is compared in turn with every listed organisation except itself,
        /// each comparison in its own write transaction. The flag becomes whether that
        /// organisation's path contains the element's integer id, and scanning stops at the first
        /// match. It ends true if any path contains the id, otherwise false, and stays unchanged
        /// when no other organisation is listed. An id that cannot be parsed is searched for as -1.
        /// </summary>
        public void CheckSubOrgsForCustomSurveyOrgRelations(List<ROrganisation> root, List<ROrganisation> allSpecificOrganisations)
        {
            var realm = DBManager.GetInstance();
            foreach (var rootOrg in root)
            {
                foreach (var organisation in allSpecificOrganisations)
                {
                    if (rootOrg.oId != organisation.oId)
                    {
                        var subOrgsVisible = organisation.path != null && organisation.path
                            .Contains(Int32.TryParse(rootOrg.oId, out int tempOrgId) ? tempOrgId : -1);
                        realm.Write(() =>
                        {
                            rootOrg.IsSubOrgsIconVisible = subOrgsVisible;
                        });

                        if (subOrgsVisible) break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies hasChildren into IsSubOrgsIconVisible, using one write transaction per
        /// organisation.
        /// </summary>
        public void CheckSubOrgsAvailable(List<ROrganisation> organisations)
        {
            var realm = DBManager.GetInstance();
            foreach (var org in organisations)
            {
                realm.Write(() =>
                {
                    org.IsSubOrgsIconVisible = org.hasChildren;
                });
            }
        }
    }
}
