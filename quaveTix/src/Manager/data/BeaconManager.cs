/*
 * Keeps beacon records (RBeacon) in the Realm database and syncs them with the server under the
 * "Beacon_Beacon" API identifier. Network calls go through RequestFactory after permission checks
 * from RealmDataManager, and exceptions are caught and copied into SamResponse.Message instead of
 * being thrown. Scanned beacons (SamBeacon) are matched to stored records by UUID (ignoring case),
 * major and minor. The matches are used to mark beacons as linked, filter them, or resolve the
 * object a beacon relates to. Update writes the relation locally first, then either uploads it or
 * hands it to QueueManager when upload is not permitted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using Newtonsoft.Json;
using quaveTix.Core;
using quaveTix.Manager.Api.Response;
using quaveTix.Manager.Api.Request;
using Realms;
using quaveTix.UI.Helper;

namespace quaveTix.Manager.data
{
    public class BeaconManager:RealmDataManager
    {
        private BeaconManager(){}

        /// <summary>
        /// Known beacon UUIDs paired with vendor labels. The labels equal the *_BEACON_ID constants
        /// below, and the UUID casing varies because comparisons elsewhere ignore case.
        /// </summary>
        public static readonly List<KeyValuePair<string, string>> UUIDS = new List<KeyValuePair<string, string>>()
        {
            new KeyValuePair<string, string>("20CAE8A0-A9CF-11E3-A5E2-0800200C9A66", "iBeacon / Estimote"),
            new KeyValuePair<string, string>("B9407F30-F5F8-466E-AFF9-25556B57FE6D", "Onyx"),
            new KeyValuePair<string, string>("EBEFD083-70A2-47C8-9837-E7B5634DF524", "Beaconic"),
            new KeyValuePair<string, string>("8deefbb9-f738-4297-8040-96668bb44281", "Roximity"),
        };
        public const string ESTIMOTE_BEACON_ID = "iBeacon / Estimote";
        public const string ONYX_BEACON_ID = "Onyx";
        public const string BEACONIC_BEACON_ID = "Beaconic";
        public const string ROXIMITY_BEACON_ID = "Roximity";

        private static readonly object SyncRoot = new object();
        private static volatile BeaconManager _instance;
        /// <summary>
        /// The fast path returns without locking once the instance exists, and the second null
        /// check inside the lock stops two threads from both creating one.
        /// </summary>
        public static BeaconManager Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }
                lock(SyncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new BeaconManager();
                    }
                }
                return _instance;
            }
        }

        public const string API_IDENTIFIER = "Beacon_Beacon";
        /// <summary>
        /// These values are sent in the "action" post field to select the server operation.
        /// </summary>
        private const string ACTION_GET     = "getRelation";
        private const string ACTION_UPDATE  = "update";
        private const string ACTION_REMOVE  = "remove";
        private const string ACTION_GET_ALL = "getAll";

        /// <summary>
        /// When download is not permitted, the message is set to "No internet connection" and the
        /// progress callback is never invoked.
        /// </summary>
        public async Task<SamResponse> GetAll(Action<object, string> onUpdateInfoView = null)
        {
            var response = new SamResponse();
            if (await IsDownloadPermitted())
            {
                try
                {
                    var postData = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action",      ACTION_GET_ALL)
                    };

                    onUpdateInfoView?.Invoke(this, Localize.GetString("loading_sam_beacon_relations"));
                    response = await RequestFactory.Create(RequestType.Default).Download<RBeacon>(API_IDENTIFIER, postData);

                    // A server-side failure is reported to the view only here; on success the
                    // loading message is the last one shown.
                    if(!response.Success) onUpdateInfoView?.Invoke(this, response.Message);
                }
                catch (Exception e)
                {
                    quaveTix.UI.Helper.Logger.WriteLine(" Load AllBeacons: " + e.Message);
                    response.Message = e.Message;
                    onUpdateInfoView?.Invoke(this, e.Message);
                }
            }
            else
            {
                response.Message = "No internet connection";
            }
            return response;
        }

        public List<RBeacon> GetAllFromRealm()
        {
            var realm = DBManager.GetInstance();
            return realm.All<RBeacon>().ToList();
        }

        /// <summary>
        /// HasActiveRelation is a string flag where "1" marks an active link. The query is lazy and
        /// runs against the Realm instance only when enumerated.
        /// </summary>
        public IQueryable<RBeacon> GetAllLinkedBeacons()
        {
            var realm = DBManager.GetInstance();
            var results = realm.All<RBeacon>().Where(b => b.HasActiveRelation != null && b.HasActiveRelation.Equals("1"));
            return results;
        }

        /// <summary>
        /// The result goes through the callback, and an empty string signals any failure. For
        /// "Inventory" (matched case-sensitively), RelationId is passed back only if
        /// InspectionObjectManager loads that object. For any other type, RelationId is looked up
        /// as an RPlace pId, and that place's objectId is passed back.
        /// </summary>
        public async Task GetObjectIdBySamBeacon(SamBeacon beacon, string type, Action<string> setObjectIdResult)
        {
            var realm = DBManager.GetInstance();
            // Unlike the other lookups, this match ignores whether the relation is active.
            var realmBeacon = realm.All<RBeacon>().FirstOrDefault(b => (b.MajorAsInt == beacon.Major) && (b.MinorAsInt == beacon.Minor) && b.Uuid.Equals(beacon.Uuid, StringComparison.OrdinalIgnoreCase));
            if (realmBeacon == null)
            {
                setObjectIdResult.Invoke(string.Empty);
                return;
            }
            if (type.Equals("Inventory"))
            {
                var response = await InspectionObjectManager.Instance.LoadById(realmBeacon.RelationId, true);
                if (!response.Success)
                {
                    setObjectIdResult.Invoke(string.Empty);
                    return;
                }
                setObjectIdResult.Invoke(realmBeacon.RelationId);
            }
            else
            {
                var place = realm.All<RPlace>().FirstOrDefault(p => p.pId == realmBeacon.RelationId);
                setObjectIdResult.Invoke(place != null ? place.objectId : string.Empty);
            }
        }

        [SuppressMessage("ReSharper", "RedundantAnonymousTypePropertyName")]
        public List<quaveTix.Core.SamBeacon> UpdateScannedBeaconLinkState(IList<SamBeacon> beacons)
        {
            var realm = DBManager.GetInstance();

            // Only active relations are considered, and this one query is reused for every scanned
            // beacon.
            var results = realm.All<RBeacon>().Where(b => b.HasActiveRelation != null && b.HasActiveRelation.Equals("1"));
            foreach (var scannedBeacon in beacons)
            {
                // Only the first matching record is used. Scanned beacons without a match keep
                // whatever IsLinked and label they already had, since nothing resets them.
                var foundRealmBeacon = results.FirstOrDefault(realmBeacon => realmBeacon.Uuid.Equals(scannedBeacon.Uuid, StringComparison.OrdinalIgnoreCase)
                    && realmBeacon.MinorAsInt == scannedBeacon.Minor
                    && realmBeacon.MajorAsInt == scannedBeacon.Major);
                if (foundRealmBeacon != null)
                {
                    Logger.WriteLine("FoundLinked" + foundRealmBeacon.RelationObjectTitle);
                    scannedBeacon.IsLinked = true;
                    scannedBeacon.LinkWithLabel = foundRealmBeacon.RelationObjectTitle;
                }
            }
            // Returns a new list holding the same beacon objects that were changed in place.
            return beacons.ToList();
        }

        /// <summary>
        /// Loops over stored records rather than scanned beacons, so the output follows Realm
        /// order. A scanned beacon matching several records is added once per record and ends up
        /// with the last record's label. An empty or whitespace relationType means no type filter.
        /// </summary>
        public List<SamBeacon> FilterScannedBeaconsByLinked(IList<SamBeacon> beacons, string relationType)
        {
            var realm = DBManager.GetInstance();

            IQueryable<RBeacon> results;
            if (!string.IsNullOrWhiteSpace(relationType))
            {
                results = realm.All<RBeacon>().Where(b => b.HasActiveRelation == "1" && b.RelationType == relationType);
            }
            else
            {
                results = realm.All<RBeacon>().Where(b => b.HasActiveRelation == "1");
            }

            var foundScannedLinkedBeacons = new List<SamBeacon>();
            foreach (var realmBeacon in results)
            {
                var foundScannedLinkedBeacon = beacons.FirstOrDefault(b => b.Major == (ulong)realmBeacon.MajorAsInt 
                    && b.Minor == (ulong)realmBeacon.MinorAsInt 
                    && b.Uuid.Equals(realmBeacon.Uuid, StringComparison.OrdinalIgnoreCase));

                if (foundScannedLinkedBeacon != null)
                {
                    foundScannedLinkedBeacon.IsLinked = true;
                    foundScannedLinkedBeacon.LinkWithLabel = realmBeacon.RelationObjectTitle;
                    foundScannedLinkedBeacons.Add(foundScannedLinkedBeacon);
                }
            }

            return foundScannedLinkedBeacons;
        }

        public async Task<SamResponse> Update(string beaconObjectId, string relationType, string relationId, bool isQueueRequest = false)
        {
            var realm = DBManager.GetInstance();
            // An unknown id returns early with a failure message and makes no network call.
            var realmBeacon = realm.Find<RBeacon>(beaconObjectId);
            if (realmBeacon != null)
            {
                // The local write happens before the permission check, so the new relation stays
                // in Realm whether the upload succeeds, fails or is queued.
                realm.Write(() =>
                {
                    realmBeacon.RelationType = relationType;
                    realmBeacon.RelationId = relationId;
                });
            }
            else
            {
                return new SamResponse() { Message = "Could not find beacon in database" };
            }
            
            var response = new SamResponse();
            if (await IsUploadPermitted(isQueueRequest))
            {
                try
                {
                    var postData = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action",       ACTION_UPDATE),
                        new KeyValuePair<string, string>("object",   realmBeacon.ToJsonObject())
                    };

                    response = await RequestFactory.Create(RequestType.Default).Upload(API_IDENTIFIER, postData);
                }
                catch (Exception e)
                {
                    quaveTix.UI.Helper.Logger.WriteLine("Update: " + e.Message);
                    response.Message = e.Message;
                    response.Success = false;
                }
            }
            else
            {
                // When a queued replay (isQueueRequest true) is still not permitted, it is not
                // queued again, and the empty default response is returned.
                if (!isQueueRequest)
                {
                    // The record is stored for later sending. The message tells the caller it was
                    // queued, not that it was sent.
                    QueueManager.AddItem(realmBeacon, action: ACTION_UPDATE, type: API_IDENTIFIER);
                    response.Message = Localize.GetString("added_to_queue");
                }
            }
            return response;
        }

        /// <summary>
        /// Sends only a remove request carrying the beacon's Id and leaves the local record
        /// untouched. When the permission check fails, nothing is sent or queued, and an empty
        /// response is returned.
        /// </summary>
        public async Task<SamResponse> DeleteRelation(string beaconObjectId)
        {
            var realm = DBManager.GetInstance();
            var realmBeacon = realm.Find<RBeacon>(beaconObjectId);
            if (realmBeacon == null) return new SamResponse() { Message = Localize.GetString("beacon_handling_could_not_find_beacon_for_relation") };

            var response = new SamResponse();
            if (await IsDownloadPermitted())
            {
                try
                {
                    var postData = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action",      ACTION_REMOVE),
                        new KeyValuePair<string, string>("beaconId",    realmBeacon.Id)
                    };

                    response = await RequestFactory.Create(RequestType.Default).Upload(API_IDENTIFIER, postData);
                }
                catch (Exception e)
                {
                    Logger.WriteLine("DeleteRelation: " + e.Message);
                    response.Message = e.Message;
                    response.Success = false;
                }
            }
            return response;
        }
    }
}
