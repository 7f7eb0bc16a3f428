/*
 * Keeps the local Realm copy of measures in step with the server's measure endpoint and sends
 * local edits back. Most download methods first check IsDownloadPermitted and delete the local
 * rows they are about to refresh inside a write. They then pass action parameters to a
 * RequestFactory request, which writes the results into Realm, and several read their result back
 * from Realm afterwards. Update either uploads a measure or, when uploading is not permitted, adds
 * it to the QueueManager queue and flags its dashboard entry. All instance methods run on one
 * lazily created singleton, and static helpers derive area ids and delete a measure with its
 * dependents.
 */
using Newtonsoft.Json;
using Realms;
using quaveTix.Helper;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models.Measures;
using quaveTix.Models.RiskAssessment;
using quaveTix.UI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.UI.Helper;

namespace quaveTix.Core
{
    /// <summary>
    /// Derives from RealmDataManager, which supplies the IsDownloadPermitted and IsUploadPermitted
    /// checks used before most network calls here.
    /// </summary>
    public class MeasureManager : RealmDataManager
    {
        /// <summary>
        /// Volatile so that the unlocked first null check in Instance sees a fully constructed
        /// manager published by another thread.
        /// </summary>
        private static volatile MeasureManager _instance;
        public const int MAX_NUMBER_OF_MEASURES_PER_REQUEST = 50;

        /// <summary>
        /// Endpoint name passed to every measure request; Update also hands it to
        /// QueueManager.AddItem with queued measures.
        /// </summary>
        public const string API_IDENTIFIER = "Measure_Measure";
        private const string API_READ_ONLY_FIELDS_IDENTIFIER = "Measure_ReadOnlyFields";

        /// <summary>
        /// Values sent as the "action" parameter to choose the server operation. The last three are
        /// public and are what Update tells apart: ACTION_REMOVE deletes, and any other action
        /// uploads the measure.
        /// </summary>
        private const string ACTION_GET_BY_ID = "getById";
        private const string ACTION_GET_BY_IDS = "getByIds";
        private const string ACTION_GET_BY_ACT_ID = "getByActId";
        private const string ACTION_GET_OVERVIEW = "getOverview";
        private const string ACTION_GET_STATISTICS = "getPersonalStatistic";
        public const string ACTION_CREATE = "create";
        public const string ACTION_SAVE = "save";
        public const string ACTION_REMOVE = "remove";

        /// <summary>
        /// Private so that the only instance comes from Instance.
        /// </summary>
        private MeasureManager()
        {
        }

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists, and the second
        /// check stops two threads that both saw null from creating two managers.
        /// </summary>
        public static MeasureManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new MeasureManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Deletes a measure together with its execution, control and attachments. The caller must
        /// already be inside a Realm write transaction, as GetById and GetByIds are. Children are
        /// removed first because the measure's execution link and id can no longer be read once the
        /// measure itself is removed. A null measure is ignored.
        /// </summary>
        public static void RemoveCascade(Realm realm, RMeasureDetail measure)
        {
            if (measure == null)
            {
                return;
            }

            if (measure.execution != null)
            {
                if (measure.execution.control != null)
                {
                    realm.Remove(measure.execution.control);
                }

                realm.Remove(measure.execution);
            }
            // Attachments are linked by the measure's numeric id and a type name rather than by a
            // Realm relation. Only attachments with a positive GaId are removed here.
            var attachments = realm.All<RAttachment>().Where(a =>
                a.GaId > 0 && a.RelatedId == measure.id && a.RelatedObjectType == "RMeasureDetail");
            if (attachments.Any())
            {
                realm.RemoveRange(attachments);
            }

            realm.Remove(measure);
        }

        /// <summary>
        /// Refreshes one measure by its server id and returns the local copy. When downloads are
        /// allowed, existing copies with that id are removed first, so the final lookup returns
        /// only what the download wrote, or null if it wrote nothing. When downloads are not
        /// allowed, the cached copy is returned untouched. Any exception goes to errorCallback and
        /// yields null.
        /// </summary>
        public async Task<RMeasureDetail> GetById(int id, Action<string> errorCallback = null)
        {
            if (await IsDownloadPermitted())
            {
                try
                {
                    Realm realm = DBManager.GetInstance();
                    IQueryable<RMeasureDetail> measures = realm.All<RMeasureDetail>().Where(m => m.id == id);
                    realm.Write(() => { foreach (var measure in measures) RemoveCascade(realm, measure); });

                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_GET_BY_ID),
                        new KeyValuePair<string, string>("id", id.ToString())
                    };

                    // The request's bulk removal is switched off. Only this id was purged above,
                    // so other cached measures stay.
                    await RequestFactory.Create(RequestType.Default)
                        .SetShouldRemoveDataBeforeWrite(false)
                        .Download<RMeasureDetail>(API_IDENTIFIER, parameters);
                }
                catch (Exception e)
                {
                    errorCallback?.Invoke(e.Message);
                    return null;
                }
            }
            return DBManager.GetInstance().All<RMeasureDetail>().FirstOrDefault(arg => arg.id == id);
        }

        /// <summary>
        /// Bulk form of GetById for a list of server ids. The response starts as a failure carrying
        /// the no-connection message, and that is what callers get when downloads are not
        /// permitted. Otherwise they get the download's response, or a failure with the exception
        /// message.
        /// </summary>
        public async Task<SamResponse> GetByIds(List<int> ids)
        {
            var ret = new SamResponse()
            {
                Success = false, Message = Localize.GetString("dl_manager_no_connection_to_network")
            };

            if (await IsDownloadPermitted())
            {
                try
                {
                    var realm = DBManager.GetInstance();
                    realm.Write(() =>
                    {
                        // All purges run in one write transaction, so an exception part way
                        // through applies none of them.
                        foreach (var id in ids)
                        {
                            foreach (var measure in realm.All<RMeasureDetail>().Where(m => m.id == id))
                                RemoveCascade(realm, measure);
                        }
                    });

                    // The ids travel as a JSON array; for example, the list 3, 7 becomes "[3,7]".
                    var parametersMeasureIds = JsonConvert.SerializeObject(ids);
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_GET_BY_IDS),
                        new KeyValuePair<string, string>("measureIds", parametersMeasureIds)
                    };
                    // Marked as an initial download, unlike the single-id fetch in GetById.
                    ret = await RequestFactory.Create(RequestType.Default)
                        .SetIsInitialDownload(true)
                        .SetShouldRemoveDataBeforeWrite(false)
                        .Download<RMeasureDetail>(API_IDENTIFIER, parameters);
                }
                catch (Exception e)
                {
                    Logger.WriteLine(e.Message);
                    ret.Message = e.Message;
                    ret.Success = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Loads the risk-assessment measures of one act and passes their object ids to onComplete.
        /// Every RRiskAssessmentMeasure without HasNode is purged first, not only those of this
        /// act, so afterwards the list holds only this download's rows. Without download
        /// permission, or after a logged exception, the list comes from whatever such rows remain
        /// in Realm and may be empty.
        /// </summary>
        public async Task GetRiskAssessmentMeasuresByActId(string placeId, string actId, string actSeqNo,
            Action<List<string>> onComplete)
        {
            if (await IsDownloadPermitted())
            {
                try
                {
                    Realm realm = DBManager.GetInstance();
                    IQueryable<RRiskAssessmentMeasure> measures =
                        realm.All<RRiskAssessmentMeasure>().Where(m => !m.HasNode);
                    realm.Write(() => { realm.RemoveRange(measures); });

                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_GET_BY_ACT_ID),
                        new KeyValuePair<string, string>("placeId", placeId),
                        new KeyValuePair<string, string>("actId", actId),
                        new KeyValuePair<string, string>("actSeqNo", actSeqNo),
                        new KeyValuePair<string, string>("simpleState", "true")
                    };

                    await RequestFactory.Create(RequestType.Default)
                        .SetShouldRemoveDataBeforeWrite(false)
                        .Download<RRiskAssessmentMeasure>(API_IDENTIFIER, parameters);
                }
                catch (Exception e)
                {
                    Logger.WriteLine(e.Message);
                }
            }

            // The query is materialised before Select, so the projection runs in memory rather
            // than in Realm's query provider.
            var ids = DBManager.GetInstance().All<RRiskAssessmentMeasure>().Where(m => !m.HasNode).ToList()
                .Select(m => m.objectId).ToList();
            onComplete?.Invoke(ids);
        }

        /// <summary>
        /// Sends a measure change to the server or queues it. A measureDetail passed in is used
        /// directly; otherwise the measure is looked up by measureDetailObjectId. With upload
        /// permission, ACTION_REMOVE deletes the measure on the server, and any other action
        /// uploads its JSON and title. Without permission, and when isQueueRequest is false, the
        /// measure is queued and the call reports success.
        /// </summary>
        public async Task<SamResponse> Update(string measureDetailObjectId, string action,
            RMeasureDetail measureDetail = null, bool isQueueRequest = false)
        {
            var ret = new SamResponse();
            var realm = DBManager.GetInstance();

            if (await IsUploadPermitted(isQueueRequest))
            {
                // If the object id finds no measure, these stay empty and the request is sent with
                // an empty id, title and object.
                string measureJson = "", gmId = "", measureTitle = "";
                if (measureDetail == null)
                {
                    measureDetail = realm.Find<RMeasureDetail>(measureDetailObjectId);
                    if (measureDetail != null)
                    {
                        measureJson = measureDetail.ToJsonObject();
                        gmId = measureDetail.id.ToString();
                        measureTitle = measureDetail.title;
                    }
                }
                else
                {
                    measureJson = measureDetail.ToJsonObject();
                    gmId = measureDetail.id.ToString();
                    measureTitle = measureDetail.title;
                }

                try
                {
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", action),
                        new KeyValuePair<string, string>("id", gmId)
                    };

                    if (action.Equals(ACTION_REMOVE))
                    {
                        // A removal sends only the action and the id.
                        ret = await RequestFactory.Create(RequestType.Default)
                            .Upload<MeasureDeleteResponse>(API_IDENTIFIER, parameters);
                        if (ret.Success)
                        {
                            // Attachment files and the local measure are deleted only after the
                            // server reports success, with the files removed first.
                            var attachments =
                                AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(measureDetailObjectId);
                            AttachmentManager.Instance.DeleteAttachmentFromFileSystem(attachments);
                            DeleteFromRealm(measureDetailObjectId);
                        }
                    }
                    else
                    {
                        parameters.Add(new KeyValuePair<string, string>("title", measureTitle));
                        parameters.Add(new KeyValuePair<string, string>("object", measureJson));

                        // The uploaded result replaces only the local object with
                        // measureDetailObjectId instead of clearing the table.
                        ret = await RequestFactory.Create(RequestType.Default)
                            .SetShouldRemoveDataBeforeWrite(false)
                            .SetShouldRemoveSingleObjectBeforeWrite(measureDetailObjectId)
                            .Upload<MeasureUploadResponse>(API_IDENTIFIER, parameters);
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteLine(e.Message ?? "");
                    ret.Success = false;
                    ret.Message = e.Message;
                }
            }
            else if (!isQueueRequest)
            {
                // Queuing needs the measure object itself, so it is looked up when the caller
                // passed none.
                if (measureDetail == null)
                {
                    measureDetail = DBManager.GetInstance().Find<RMeasureDetail>(measureDetailObjectId);
                }

                if (measureDetail != null)
                {
                    QueueManager.AddItem(measureDetail, action, API_IDENTIFIER);
                    ret.Message = Localize.GetString("added_to_queue");
                    ret.Success = true;
                    ret.ObjectId = measureDetail.ObjectId;
                    // The matching dashboard row, if there is one, is flagged Queued in its own
                    // write.
                    var dashboardItem = realm.All<RDashboard>()
                        .FirstOrDefault(arg => arg.DetailsObjectId == measureDetail.ObjectId);
                    if (dashboardItem != null)
                        realm.Write(() => { dashboardItem.Queued = true; });
                }
                else
                {
                    ret.Message = "Error - Could not find measure Object";
                }
            }

            return ret;
        }

        /// <summary>
        /// Removes only the RMeasureDetail row; a missing object makes this a no-op.
        /// </summary>
        private void DeleteFromRealm(string measureObjectId)
        {
            var realm = DBManager.GetInstance();
            var obj = realm.Find<RMeasureDetail>(measureObjectId);
            if (obj != null)
            {
                using (var trans = realm.BeginWrite())
                {
                    realm.Remove(obj);
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Marks a measure's execution as done from the dashboard, then saves it through Update.
        /// measureObjectId is a Realm object id by default. When useRealmObjectId is false it is
        /// the numeric server id as a string, and a non-numeric or out-of-range value is logged and
        /// treated as not found. A measure that is not found returns a new, empty SamResponse.
        /// </summary>
        public async Task<SamResponse> HandleDashboardMeasureControlledAction(string measureObjectId, bool controlStateControlled, bool useRealmObjectId = true)
        {
            var realm = DBManager.GetInstance();
            RMeasureDetail measure;
            
            if (useRealmObjectId)
            {
                measure = realm.Find<RMeasureDetail>(measureObjectId);
            }
            else
            {
                try
                {
                    var measureId = Convert.ToInt32(measureObjectId);
                    measure = realm.All<RMeasureDetail>().FirstOrDefault(arg => arg.id == measureId);
                }
                catch (Exception e)
                {
                    measure = null;
                    Logger.WriteLine("find by measure id failed:" + e.Message);
                }
            }
            
            var ret = new SamResponse();

            if (measure != null)
            {
                // The commit sits inside the execution check. With no execution, the transaction
                // is disposed uncommitted and nothing changes, but the measure is still passed to
                // Update below.
                using (var trans = realm.BeginWrite())
                {
                    if (measure.execution != null)
                    {
                        measure.execution.date = DateFormatter.ParseDateTimeToString(DateTime.Now);
                        // The execution is forced to complete, with progress 100 and status DONE,
                        // stamped with the current time.
                        measure.execution.progress = 100;
                        measure.execution.status = "DONE";

                        if (measure.execution.control != null)
                        {
                            // The control is always marked OK. controlStateControlled only decides
                            // whether its status becomes DONE or OPEN.
                            measure.execution.control.isOk = "y";
                            measure.execution.control.date = DateFormatter.ParseDateTimeToString(DateTime.Now);
                            measure.execution.control.status = controlStateControlled ? "DONE" : "OPEN";
                        }

                        trans.Commit();
                    }
                }

                // The measure object is passed directly, so the empty object id is not used for
                // the lookup. When uploading is not permitted, this call queues the measure.
                ret = await Update("", ACTION_SAVE, measure);
            }

            return ret;
        }

        /// <summary>
        /// Fetches the read-only field definitions with a fixed "get" action. Unlike the other
        /// downloads, it neither checks download permission nor catches exceptions here.
        /// </summary>
        public async Task<SamResponse> LoadReadOnlyFields(bool initialDownload = false)
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("action", "get")
            };

            return await RequestFactory.Create(RequestType.Default)
                .SetIsInitialDownload(initialDownload)
                .Download<RMeasureReadOnlyFields>(API_READ_ONLY_FIELDS_IDENTIFIER, parameters);
        }

        /// <summary>
        /// Builds a temporary area id from the current Unix time in seconds plus the user id,
        /// dropping the first digit. For example, a sum of 1234567890 becomes "234567890", which
        /// parses as 234567890. Returns 0 when there is no user, or when the remaining digits do
        /// not parse as an int, such as when they exceed int.MaxValue or nothing remains.
        /// </summary>
        public static int GetMeasureSurveyTempAreaId()
        {
            int areaId = 0;
            var user = new UserManager().GetUser();
            if (user == null) return areaId;

            if (!int.TryParse(
                (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + user.Id)
                .ToString()
                .Substring(1), out areaId))
            {
                areaId = 0;
            }

            return areaId;
        }

        /// <summary>
        /// Returns 1 for any area other than exactly "tmpSurvey" (case-sensitive), including null
        /// or blank. "tmpSurvey" gets the time-based id from GetMeasureSurveyTempAreaId.
        /// </summary>
        public static int GetMeasureAreaId(string area)
        {
            if (string.IsNullOrWhiteSpace(area)) return 1;
            if (!area.Equals("tmpSurvey")) return 1;
            return GetMeasureSurveyTempAreaId();
        }

        /// <summary>
        /// Looks up a measure by server id. Returns null when no realm is available or no measure
        /// matches.
        /// </summary>
        public RMeasureDetail GetFromDB(int gmId)
        {
            var realm = DBManager.GetInstance();
            return realm?.All<RMeasureDetail>().FirstOrDefault(m => m.id == gmId);
        }

        /// <summary>
        /// Looks up a measure by Realm object id. Blank ids return null without touching the
        /// database.
        /// </summary>
        public RMeasureDetail GetFromDBByObjectId(string objectId)
        {
            return string.IsNullOrWhiteSpace(objectId)
                ? null
                : DBManager.GetInstance()?.Find<RMeasureDetail>(objectId);
        }

        /// <summary>
        /// Asks the server for the overview count under the optional filter and returns it. Returns
        /// -1 when downloads are not allowed, the request fails, or no count row arrives. Old
        /// RMeasureCount rows are cleared first, so the value read afterwards comes from this
        /// request.
        /// </summary>
        public async Task<int> GetMeasureCount(List<ListFilterItem> filter = null)
        {
            var ret = new SamResponse();
            if (await IsDownloadPermitted())
            {
                try
                {
                    var realm = DBManager.GetInstance();
                    realm.Write(() =>
                    {
                        var count = realm.All<RMeasureCount>();
                        realm.RemoveRange(count);
                    });

                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_GET_OVERVIEW),
                        new KeyValuePair<string, string>("count", "true"),
                    };

                    // Filters are sent as they are here; blank values are not stripped as they are
                    // in GetMeasures.
                    if (filter != null && filter.Any())
                    {
                        var filterString = JsonConvert.SerializeObject(filter);
                        parameters.Add(new KeyValuePair<string, string>("filter", filterString));
                    }

                    ret = await RequestFactory.Create(RequestType.Default)
                        .Download<RMeasureCount>(API_IDENTIFIER, parameters);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    ret.Message = e.Message;
                }
            }

            if (ret.Success) return DBManager.GetInstance().All<RMeasureCount>().FirstOrDefault()?.count ?? -1;
            return -1;
        }

        /// <summary>
        /// Downloads one page of the overview, with startIndex and count sent as start and limit.
        /// Returns the ids the response records in SamIds, or an empty list on any failure.
        /// Downloaded measures are added to Realm without clearing earlier pages.
        /// </summary>
        public async Task<List<string>> GetMeasures(int startIndex, int count, List<ListFilterItem> filter = null)
        {
            var ret = new SamResponse();
            if (await IsDownloadPermitted())
            {
                try
                {
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_GET_OVERVIEW),
                        new KeyValuePair<string, string>("start", startIndex.ToString()),
                        new KeyValuePair<string, string>("limit", count.ToString())
                    };

                    if (filter != null && filter.Any())
                    {
                        // Items with a null or whitespace-only Value are dropped, and the
                        // parameter is left out if none remain. For example, items with values " "
                        // and "x" send only the second.
                        var mFilter = filter.Where(f => f.Value != null && f.Value.Trim() != string.Empty).ToList();
                        if (mFilter.Any())
                        {
                            var filterString = JsonConvert.SerializeObject(mFilter);
                            parameters.Add(new KeyValuePair<string, string>("filter", filterString));
                        }
                    }

                    ret = await RequestFactory.Create(RequestType.Default)
                        .SetShouldRemoveDataBeforeWrite(false)
                        .SetShouldSaveSamIds(true)
                        .Download<RMeasureDetail>(API_IDENTIFIER, parameters);
                }
                catch (Exception e)
                {
                    Logger.WriteLine(e.Message);
                }
            }

            if (ret.Success && ret.SamIds != null) return ret.SamIds.ToList();
            return new List<string>();
        }

        /// <summary>
        /// Replaces the cached personal statistics, optionally for one place. The response starts
        /// as a success, so when downloads are not permitted the caller sees success and the old
        /// statistics remain.
        /// </summary>
        public async Task<SamResponse> GetMeasureStatistics(string placeObjectId)
        {
            var ret = new SamResponse()
            {
                Success = true
            };

            if (await IsDownloadPermitted())
            {
                try
                {
                    var realm = DBManager.GetInstance();
                    realm.Write(() =>
                    {
                        // Statistics and their types are cleared together in one write before the
                        // new download.
                        realm.RemoveAll<RMeasureStatistic>();
                        realm.RemoveAll<RMeasureStatisticTypes>();
                    });

                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_GET_STATISTICS)
                    };

                    if (!string.IsNullOrWhiteSpace(placeObjectId))
                    {
                        var place = PlaceManager.GetPlaceByObjectId(placeObjectId);
                        if (place != null)
                        {
                            // The place's pId is sent as a one-element array; for example, pId 12
                            // gives "[12]". A place object id that resolves to no place sends no
                            // place filter.
                            parameters.Add(new KeyValuePair<string, string>("placeIds", "[" + place.pId + "]"));
                        }
                    }

                    ret = await RequestFactory.Create(RequestType.Default)
                        .Download<RMeasureStatistic>(API_IDENTIFIER, parameters);
                }
                catch (Exception e)
                {
                    Logger.WriteLine(e.Message);
                    ret.Success = false;
                    ret.Message = e.Message;
                }
            }

            return ret;
        }

        /// <summary>
        /// Reads a cached statistic by its status string. Returns null when none with that status
        /// is stored.
        /// </summary>
        public RMeasureStatistic GetMeasureStatistic(string status)
        {
            return DBManager.GetInstance().All<RMeasureStatistic>().FirstOrDefault(s => s.gmStatus == status);
        }

        /// <summary>
        /// True only for the exact, case-sensitive area names regulation, customerLegal and
        /// legaldb.
        /// </summary>
        public bool IsLegalDbMeasure(string area)
        {
            if (string.IsNullOrWhiteSpace(area)) return false;
            return area == "regulation" || area == "customerLegal" || area == "legaldb";
        }

        /// <summary>
        /// Lock object for Instance. Static field initializers run before Instance can first be
        /// used, so it exists at the first lock.
        /// </summary>
        private static readonly object SyncRoot = new object();
    }
}
