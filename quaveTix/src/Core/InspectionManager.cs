/*
 * Fetches inspections from the server into the local Realm store by place, category, object page,
 * id or search text. It also uploads an edited inspection, or queues it when the upload is not
 * permitted. Each download follows the same path: GetStoredObjectIds records the stored ObjectIds,
 * the request writes its rows, and MergeDownloadedInspections treats rows with unseen ObjectIds as
 * downloaded and removes the older copies they replace. A queued inspection is not replaced by a
 * download; its downloaded copy is flagged IsQueued instead, so one Id can be stored twice.
 * GetById and GetAll therefore prefer the queued copy, and the list lookups fall back to stored
 * data when a download fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using Newtonsoft.Json;
using quaveTix.Manager;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models.Inspection;
using quaveTix.UI.Helper;

namespace quaveTix.Core
{
    /// <summary>
    /// Downloads the inspections into Realm and uploads an edited inspection (queued when offline).
    /// </summary>
    public class InspectionManager : RealmDataManager
    {
        #region API
        public const string API_IDENTIFIER = "Inspection_Inspection";
        private const string ACTION_GET_ALL = "getAll";
        private const string ACTION_GET_ALL_BY_OBJECT_ID = "getAllByObjectId";
        private const string ACTION_GET = "get";
        private const string ACTION_SEARCH = "search";
        public const string ACTION_SAVE = "save";
        #endregion

        /// <summary>
        /// Loading this place replaces every stored inspection that is not queued, not only those
        /// whose Id came back.
        /// </summary>
        public const string ROOT_PLACE_ID = "1";

        #region fields & ctor
        private static readonly object SyncRoot = new object();
        private static volatile InspectionManager _instance;

        private InspectionManager()
        {
        }

        public static InspectionManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                            _instance = new InspectionManager();
                    }
                }

                return _instance;
            }
        }
        #endregion

        #region api methods

        public async Task<SamResponse> LoadByPlace(string placeId)
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("action", ACTION_GET_ALL),
                new KeyValuePair<string, string>("placeId", placeId)
            };

            // For place "1" the scope matches every inspection; for other places only earlier rows
            // whose Id came back are replaced. Example: with ids 5 and 6 stored and a download
            // returning 5 and 7, place "1" drops 6 while any other place keeps it.
            Func<RInspectionDetails, bool> replacedScope = null;
            if (placeId == ROOT_PLACE_ID)
            {
                replacedScope = i => true;
            }

            var (samResponse, _) = await DownloadInspections(parameters, replacedScope);
            return samResponse;
        }

        public async Task<List<RInspectionDetails>> GetInspectionsByPlace(string placeId)
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("action", ACTION_GET_ALL),
                new KeyValuePair<string, string>("placeId", placeId)
            };

            // No replaced scope is given, so stored inspections outside the result stay.
            var (samResponse, inspections) = await DownloadInspections(parameters, null);
            if (samResponse.Success)
            {
                return inspections;
            }

            // Used when the download was not permitted or failed: stored inspections are filtered
            // by place instead.
            return FilterByPlace(GetAll(), placeId);
        }

        public async Task<List<RInspectionDetails>> GetInspectionsByCategory(int categoryId)
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("action", ACTION_GET_ALL),
                new KeyValuePair<string, string>("categoryId", categoryId.ToString())
            };

            var (samResponse, inspections) = await DownloadInspections(parameters, null);
            if (samResponse.Success)
            {
                return inspections;
            }

            // Offline the category comes from the stored object; an inspection whose object is not
            // stored is matched by its category name.
            var categoryIds = InspectionObjectCategoryManager.Instance.GetIdsRecursive(categoryId);
            var categoryNames = categoryIds
                .Select(id => InspectionObjectCategoryManager.Instance.GetById(id)?.Name)
                .Where(n => !string.IsNullOrWhiteSpace(n))
                .ToList();
            // Maps each stored object's Oid to its CategoryId. The lookup below matches an
            // inspection to an object through InventoryId as text.
            var objectCategoryIds = GetObjectValues(o => o.CategoryId);

            // Example: an inspection with InventoryId 12 and a stored object with Oid "12" in
            // category 4 is kept when 4 is in categoryIds. Without such an object, the
            // inspection's CategoryName must equal one of the stored category names.
            return GetAll().Where(i => objectCategoryIds.TryGetValue(i.InventoryId.ToString(), out var objectCategoryId)
                    ? categoryIds.Contains(objectCategoryId)
                    : categoryNames.Contains(i.CategoryName))
                .ToList();
        }

        public async Task<SamResponse> LoadByObjectPaged(string objectId, int start, int count, bool refresh = false)
        {
            var samResponse = GetNoConnectionResponse();

            if (await IsDownloadPermitted())
            {
                try
                {
                    // Taken before the request so the merge can tell the new rows from the old
                    // ones.
                    var previousObjectIds = GetStoredObjectIds();
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_GET_ALL_BY_OBJECT_ID),
                        new KeyValuePair<string, string>("objectId", objectId),
                        new KeyValuePair<string, string>("start", start.ToString()),
                        new KeyValuePair<string, string>("limit", count.ToString())
                    };

                    samResponse = await RequestFactory.Create(RequestType.Default)
                        .Download<RInspectionsPaged>(API_IDENTIFIER, parameters);

                    if (samResponse.Success)
                    {
                        // On refresh, every earlier inspection of this object is replaced, even
                        // one missing from this page. Otherwise only earlier rows whose Id came
                        // back are replaced.
                        Func<RInspectionDetails, bool> replacedScope = null;
                        if (refresh)
                        {
                            replacedScope = i => i.InventoryId.ToString() == objectId;
                        }

                        MergeDownloadedInspections(previousObjectIds, replacedScope);
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                    // A new response replaces the earlier one, so the no-connection text is not
                    // kept.
                    samResponse = new SamResponse { Success = false, Message = ex.Message };
                }
            }

            return samResponse;
        }

        public async Task<SamResponse> LoadById(int id)
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("action", ACTION_GET),
                new KeyValuePair<string, string>("id", id.ToString())
            };

            var (samResponse, _) = await DownloadInspections(parameters, null);
            return samResponse;
        }

        public async Task<List<RInspectionDetails>> Find(string searchText)
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("action", ACTION_SEARCH),
                new KeyValuePair<string, string>("searchText", searchText)
            };

            var (samResponse, inspections) = await DownloadInspections(parameters, null);
            if (samResponse.Success)
            {
                return inspections;
            }

            // Searches the stored inspections, one copy per Id, for the text in the inventory
            // name, inventory number or serial number.
            return GetAll().Where(i => Contains(i.InventoryName, searchText)
                                       || Contains(i.InventarNr, searchText)
                                       || Contains(i.SerienNr, searchText)).ToList();
        }

        public async Task<SamResponse> Upload(string objectId, bool isQueueRequest = false)
        {
            var samResponse = new SamResponse { Message = string.Empty, Success = false };
            // Lookup is by ObjectId, so exactly one stored copy is uploaded even when two copies
            // share its Id.
            var inspection = DBManager.GetInstance().Find<RInspectionDetails>(objectId);

            if (inspection == null)
            {
                return samResponse;
            }

            try
            {
                // When the upload is not permitted and this call comes from the queue, neither
                // branch runs and the default failure with an empty message is returned.
                if (await IsUploadPermitted(isQueueRequest))
                {
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_SAVE),
                        new KeyValuePair<string, string>("id", inspection.Id.ToString()),
                        new KeyValuePair<string, string>("data", JsonConvert.SerializeObject(inspection))
                    };

                    samResponse = await RequestFactory.Create(RequestType.Default)
                        .SetShouldRemoveDataBeforeWrite(false)
                        .Upload<InspectionDetailsUploadResponse>(API_IDENTIFIER, parameters);

                    if (samResponse.Success)
                    {
                        // Clears the queued flag on every copy with this Id and on the matching
                        // dashboard entries.
                        SetQueued(inspection.Id, false);
                    }
                }
                else if (!isQueueRequest)
                {
                    QueueManager.AddItem(inspection, ACTION_SAVE, API_IDENTIFIER);
                    // The flag lets later downloads keep this copy, and lets GetById and GetAll
                    // prefer it.
                    SetQueued(inspection.Id, true);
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
        #endregion

        #region utilities

        public RInspectionDetails GetById(int id)
        {
            // Two rows share an Id when a queued copy and a downloaded copy coexist; the queued
            // one is returned then. Otherwise the first row is returned, or null when there is
            // none.
            var inspections = DBManager.GetInstance().All<RInspectionDetails>().Where(i => i.Id == id).ToList();
            if (inspections.Count > 1)
            {
                var queuedObjectIds = QueueManager.GetQueuedObjectIds(nameof(RInspectionDetails));
                return inspections.FirstOrDefault(i => queuedObjectIds.Contains(i.ObjectId)) ?? inspections.First();
            }

            return inspections.FirstOrDefault();
        }

        public List<RInspectionDetails> FilterByPlace(List<RInspectionDetails> inspections, string placeId)
        {
            // A null list becomes an empty list, and a blank placeId returns the input unfiltered.
            if (inspections == null || string.IsNullOrWhiteSpace(placeId))
            {
                return inspections ?? new List<RInspectionDetails>();
            }

            var placeIds = PlaceManager.GetIdsRecursive(placeId);
            var objectPlaceIds = GetObjectValues(o => o.PlaceId);

            // An inspection whose object is not stored is kept. Otherwise its object's PlaceId
            // must be among the ids returned by PlaceManager.GetIdsRecursive.
            return inspections.Where(i => !objectPlaceIds.TryGetValue(i.InventoryId.ToString(), out var objectPlaceId)
                                          || placeIds.Contains(objectPlaceId)).ToList();
        }

        private List<RInspectionDetails> GetAll()
        {
            // Keeps one row per Id, preferring the copy waiting in the queue.
            var queuedObjectIds = QueueManager.GetQueuedObjectIds(nameof(RInspectionDetails));
            return DBManager.GetInstance().All<RInspectionDetails>().ToList()
                .GroupBy(i => i.Id)
                .Select(g => g.FirstOrDefault(i => queuedObjectIds.Contains(i.ObjectId)) ?? g.First())
                .ToList();
        }

        private static Dictionary<string, int> GetObjectValues(Func<RInspectionObject, int> value)
        {
            // Objects with a blank Oid are skipped, and grouping keeps only the first object of
            // each Oid, so ToDictionary gets no repeated key.
            return DBManager.GetInstance().All<RInspectionObject>().ToList()
                .Where(o => !string.IsNullOrWhiteSpace(o.Oid))
                .GroupBy(o => o.Oid)
                .ToDictionary(g => g.Key, g => value(g.First()));
        }

        private async Task<(SamResponse, List<RInspectionDetails>)> DownloadInspections(
            List<KeyValuePair<string, string>> parameters, Func<RInspectionDetails, bool> replacedScope)
        {
            // When the download is not permitted or fails, the result is this response with an
            // empty list, and callers check Success before using the list.
            var samResponse = GetNoConnectionResponse();
            var inspections = new List<RInspectionDetails>();

            if (await IsDownloadPermitted())
            {
                try
                {
                    var previousObjectIds = GetStoredObjectIds();

                    samResponse = await RequestFactory.Create(RequestType.Default)
                        .SetShouldRemoveDataBeforeWrite(false)
                        .Download<RInspectionDetails>(API_IDENTIFIER, parameters);

                    if (samResponse.Success)
                    {
                        inspections = MergeDownloadedInspections(previousObjectIds, replacedScope);
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                    samResponse = new SamResponse { Success = false, Message = ex.Message };
                }
            }

            return (samResponse, inspections);
        }

        private static HashSet<string> GetStoredObjectIds()
        {
            return new HashSet<string>(DBManager.GetInstance().All<RInspectionDetails>().ToList().Select(i => i.ObjectId));
        }

        // A downloaded inspection replaces the stored ones of the same id, except one waiting in the
        // queue: that one stays and the downloaded copy is marked as queued.
        private static List<RInspectionDetails> MergeDownloadedInspections(ICollection<string> previousObjectIds,
            Func<RInspectionDetails, bool> replacedScope)
        {
            var realm = DBManager.GetInstance();
            var storedInspections = realm.All<RInspectionDetails>().ToList();
            // New rows are those missing from the snapshot. They stay in the store and are
            // returned to the caller.
            var downloadedInspections = storedInspections.Where(i => !previousObjectIds.Contains(i.ObjectId)).ToList();
            var previousInspections = storedInspections.Where(i => previousObjectIds.Contains(i.ObjectId)).ToList();
            var downloadedIds = new HashSet<int>(downloadedInspections.Select(i => i.Id));
            var queuedObjectIds = QueueManager.GetQueuedObjectIds(nameof(RInspectionDetails));

            realm.Write(() =>
            {
                foreach (var previousInspection in previousInspections)
                {
                    var isDownloaded = downloadedIds.Contains(previousInspection.Id);
                    // An earlier row is left alone when no downloaded row has its Id and the row
                    // is outside replacedScope.
                    if (!isDownloaded && (replacedScope == null || !replacedScope(previousInspection)))
                    {
                        continue;
                    }

                    // A queued earlier row survives and its downloaded copies are flagged
                    // IsQueued, leaving two rows with the same Id.
                    if (queuedObjectIds.Contains(previousInspection.ObjectId))
                    {
                        foreach (var downloadedInspection in downloadedInspections.Where(i => i.Id == previousInspection.Id))
                        {
                            downloadedInspection.IsQueued = true;
                        }

                        continue;
                    }

                    realm.Remove(previousInspection);
                }
            });

            return downloadedInspections;
        }

        private static void SetQueued(int id, bool isQueued)
        {
            var realm = DBManager.GetInstance();
            // The queries run before the write. The update covers every row with this Id and every
            // inspection-type dashboard entry whose Id is the same number as text.
            var inspections = realm.All<RInspectionDetails>().Where(i => i.Id == id).ToList();
            var dashboardId = id.ToString();
            var dashboardItems = realm.All<RDashboard>()
                .Where(d => d.Type == DashboardManager.TYPE_INSPECTION && d.Id == dashboardId)
                .ToList();

            realm.Write(() =>
            {
                foreach (var inspection in inspections)
                {
                    inspection.IsQueued = isQueued;
                }

                foreach (var dashboardItem in dashboardItems)
                {
                    dashboardItem.Queued = isQueued;
                }
            });
        }
        #endregion
    }
}
