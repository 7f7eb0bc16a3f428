/*
 * Fetches the checklist tasks of a set of inspections from the server into the local Realm store,
 * and sends edited tasks back or puts them on the upload queue when the upload is not permitted.
 * Load first records the ObjectIds already stored and then lets the download write its rows.
 * MergeDownloadedChecklists then counts every row with an ObjectId not in that record as
 * downloaded, and removes the older rows of the requested inspections. A task waiting in the queue
 * wins over its downloaded copy, both in the merge and in GetByInspectionId, and GetTaskKey ties
 * the copies of one task together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using Newtonsoft.Json;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.UI.Helper;

namespace quaveTix.Core
{
    /// <summary>
    /// Downloads the checklist tasks of inspections and uploads their results (queued when offline).
    /// </summary>
    public class InspectionChecklistsManager : RealmDataManager
    {
        #region API
        public const string API_IDENTIFIER = "Inspection_Checklist";
        private const string ACTION_GET_ALL = "getAll";
        public const string ACTION_SAVE = "save";
        #endregion

        public const string CHECKLIST_TYPE_CATEGORY = "category";
        public const string CHECKLIST_TYPE_INVENTORY = "inventory";

        #region fields & ctor
        private static readonly object SyncRoot = new object();
        private static volatile InspectionChecklistsManager _instance;

        private InspectionChecklistsManager()
        {
        }

        public static InspectionChecklistsManager Instance
        {
            get
            {
                // The outer test skips the lock once the instance exists; the inner test stops two
                // threads that both passed the outer test from each creating an instance, and
                // volatile lets threads that skip the lock see the finished object.
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                            _instance = new InspectionChecklistsManager();
                    }
                }

                return _instance;
            }
        }
        #endregion

        #region api methods

        public async Task<SamResponse> Load(List<int> inspectionIds)
        {
            // Nothing to fetch, so the call reports success without touching the network or the
            // store.
            if (inspectionIds == null || !inspectionIds.Any())
            {
                return new SamResponse { Success = true, Message = string.Empty };
            }

            // This stays the result when IsDownloadPermitted returns false, so a call made offline
            // fails with the no-network text.
            var samResponse = new SamResponse
            {
                Success = false,
                Message = Localize.GetString("dl_manager_no_connection_to_network")
            };

            if (await IsDownloadPermitted())
            {
                try
                {
                    // Taken before the request: afterwards any stored ObjectId missing from this
                    // set is treated by the merge as a newly downloaded row.
                    var previousObjectIds = new HashSet<string>(DBManager.GetInstance().All<RInspectionChecklistDetail>()
                        .ToList()
                        .Select(c => c.ObjectId));

                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_GET_ALL),
                        new KeyValuePair<string, string>("inspectionIds", JsonConvert.SerializeObject(inspectionIds))
                    };

                    // The earlier rows must still be in the store after the download, because the
                    // merge compares them with the new copies of the same task.
                    samResponse = await RequestFactory.Create(RequestType.Default)
                        .SetShouldRemoveDataBeforeWrite(false)
                        .Download<RInspectionChecklistDetail>(API_IDENTIFIER, parameters);

                    if (samResponse.Success)
                    {
                        // Ids become strings because InspectionId on the checklist is compared as
                        // text; for example, 42 becomes "42".
                        MergeDownloadedChecklists(previousObjectIds, inspectionIds.Select(id => id.ToString()).ToList());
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

        public async Task<SamResponse> Upload(IEnumerable<RInspectionChecklistDetail> checklists, bool isQueueRequest = false)
        {
            // Null entries are dropped and a null sequence becomes empty. An empty list counts as
            // success and nothing is sent.
            var checklistList = checklists?.Where(c => c != null).ToList() ?? new List<RInspectionChecklistDetail>();
            var samResponse = new SamResponse { Message = string.Empty, Success = false };

            if (!checklistList.Any())
            {
                samResponse.Success = true;
                return samResponse;
            }

            try
            {
                if (await IsUploadPermitted(isQueueRequest))
                {
                    // The request carries a single inspectionId, taken from the first entry,
                    // together with the whole list serialized as JSON.
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_SAVE),
                        new KeyValuePair<string, string>("inspectionId", checklistList.First().InspectionId),
                        new KeyValuePair<string, string>("data", JsonConvert.SerializeObject(checklistList))
                    };

                    samResponse = await RequestFactory.Create(RequestType.Default)
                        .SetShouldRemoveDataBeforeWrite(false)
                        .Upload<InspectionChecklistUploadResponse>(API_IDENTIFIER, parameters);
                }
                else if (!isQueueRequest)
                {
                    // Reached when the upload is not permitted on a direct call: each task is
                    // queued on its own and the call reports success. With isQueueRequest true,
                    // nothing is queued again and the default failure with an empty message is
                    // returned.
                    foreach (var checklist in checklistList)
                    {
                        QueueManager.AddItem(checklist, ACTION_SAVE, API_IDENTIFIER);
                    }

                    samResponse.Message = Localize.GetString("added_to_queue");
                    samResponse.Success = true;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message);
                samResponse.Success = false;
                samResponse.Message = ex.Message;
            }

            return samResponse;
        }

        public async Task<SamResponse> Upload(string objectId, bool isQueueRequest = false)
        {
            // An unknown objectId gives a failure with an empty message, before any permission
            // check.
            var checklist = DBManager.GetInstance().Find<RInspectionChecklistDetail>(objectId);
            if (checklist == null)
            {
                return new SamResponse { Message = string.Empty, Success = false };
            }

            return await Upload(new List<RInspectionChecklistDetail> { checklist }, isQueueRequest);
        }
        #endregion

        #region utilities

        /// <summary>
        /// Copies with the same task key collapse to one, and the copy waiting in the queue is
        /// preferred. Category tasks come first, then tasks sort by ChecklistId and OrderNo as
        /// numbers, so "10" comes after "9".
        /// </summary>
        public List<RInspectionChecklistDetail> GetByInspectionId(int inspectionId)
        {
            var id = inspectionId.ToString();
            var queuedObjectIds = QueueManager.GetQueuedObjectIds(nameof(RInspectionChecklistDetail));

            return DBManager.GetInstance().All<RInspectionChecklistDetail>()
                .Where(c => c.InspectionId == id)
                .ToList()
                .GroupBy(GetTaskKey)
                .Select(g => g.FirstOrDefault(c => queuedObjectIds.Contains(c.ObjectId)) ?? g.First())
                .OrderBy(c => c.ChecklistType == CHECKLIST_TYPE_CATEGORY ? 0 : 1)
                .ThenBy(c => ToNumber(c.ChecklistId))
                .ThenBy(c => ToNumber(c.OrderNo))
                .ToList();
        }

        // Downloaded tasks replace the stored tasks of the same inspections, except tasks waiting in
        // the queue, which stay instead of their downloaded copies.
        private static void MergeDownloadedChecklists(ICollection<string> previousObjectIds, ICollection<string> inspectionIds)
        {
            var realm = DBManager.GetInstance();
            var storedChecklists = realm.All<RInspectionChecklistDetail>().ToList();
            // previousChecklists holds only the requested inspections, so stored tasks of other
            // inspections are untouched.
            var downloadedChecklists = storedChecklists.Where(c => !previousObjectIds.Contains(c.ObjectId)).ToList();
            var previousChecklists = storedChecklists
                .Where(c => previousObjectIds.Contains(c.ObjectId) && inspectionIds.Contains(c.InspectionId))
                .ToList();
            var queuedObjectIds = QueueManager.GetQueuedObjectIds(nameof(RInspectionChecklistDetail));

            realm.Write(() =>
            {
                // Example: a stored task with key 5|2|9 that is not queued is removed, and its
                // downloaded copy stays. If it is queued, it stays and every downloaded row with
                // key 5|2|9 is removed instead.
                foreach (var previousChecklist in previousChecklists)
                {
                    if (!queuedObjectIds.Contains(previousChecklist.ObjectId))
                    {
                        realm.Remove(previousChecklist);
                        continue;
                    }

                    var key = GetTaskKey(previousChecklist);
                    // IsValid skips rows already removed in this transaction, which happens when
                    // two queued rows share one key.
                    foreach (var downloadedChecklist in downloadedChecklists.Where(c => c.IsValid && GetTaskKey(c) == key))
                    {
                        realm.Remove(downloadedChecklist);
                    }
                }
            });
        }

        private static string GetTaskKey(RInspectionChecklistDetail checklist)
        {
            // The key is the same for every copy of a task whatever its ObjectId; for example,
            // inspection "5", checklist "2" and task "9" give "5|2|9".
            return $"{checklist.InspectionId}|{checklist.ChecklistId}|{checklist.TaskId}";
        }

        private static int ToNumber(string value)
        {
            // Null or non-numeric values become int.MaxValue, so they sort after every number.
            return int.TryParse(value, out var number) ? number : int.MaxValue;
        }
        #endregion
    }
}
