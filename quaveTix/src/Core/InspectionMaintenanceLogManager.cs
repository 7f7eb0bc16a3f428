/*
 * Acts as a process-wide singleton that talks to the maintenance-log controller on the server and
 * maps maintenance type and status ids to display strings. GetCount and LoadPaged build key/value
 * request parameters and hand them to RequestFactory, which downloads the typed result. Upload
 * does something only for a log detail already stored in the local Realm database: it sends it as
 * JSON, or queues it when uploading is not permitted. The lookup helpers index into lists that are
 * built lazily on first access and cached in fields. Request errors are not rethrown; their
 * messages are copied into the returned SamResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Manager.data;
using quaveTix.Models;
using quaveTix.Models.Inspection;
using quaveTix.Models.Labels;
using quaveTix.UI.Helper;
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;
using Xamarin.Forms.Internals;

namespace quaveTix.Core
{
    public class InspectionMaintenanceLogManager : RealmDataManager
    {
        #region API
        /// <summary>
        /// The controller identifier is used for the download and upload calls and is passed to
        /// QueueManager.AddItem when Upload queues an item.
        /// </summary>
        public const string API_IDENTIFIER = "Inspection_MaintenanceLogController";
        private const string ACTION_GET_COUNT = "getTotalCount";
        private const string ACTION_GET_ALL = "getAll";
        private const string ACTION_GET_ALL_BY_OBJECT_ID = "getAllByObjectId";
        public const string ACTION_UPDATE = "update";
        #endregion

        #region fields & ctor
        /// <summary>
        /// Used only to lock creation of the singleton, so no two threads can construct it at once.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// volatile makes a reference written under the lock visible to threads that read it in the
        /// unlocked first check.
        /// </summary>
        private static volatile InspectionMaintenanceLogManager _instance;
        /// <summary>
        /// The type and status caches stay null until their properties are first read, and a null
        /// value makes the next read rebuild them.
        /// </summary>
        private List<string> typeLocalizations;
        private List<string> statusLocalizations;

        // Private constructor for the singleton
        private InspectionMaintenanceLogManager()
        {
        }

        public static InspectionMaintenanceLogManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        // The second null check matters because another thread may have created
                        // the instance while this thread waited for the lock.
                        if (_instance == null)
                            _instance = new InspectionMaintenanceLogManager();
                    }
                }

                return _instance;
            }
        }
        #endregion

        #region api methods

        /// <summary>
        ///     Requests the count of inspection maintenance logs from the server.
        /// </summary>
        /// <param name="objectId">Specifies for which object the logs should be queried. Ignored if parameter is 0.</param>
        /// <param name="categoryId">Specifies for which category the logs should be queried. Ignored if parameter is 0.</param>
        /// <param name="placeId">Specifies for which place the logs should be queried. Ignored if parameter is 0.</param> 
        public async Task<SamResponse> GetCount(int objectId = 0, int categoryId = 0, int placeId = 0)
        {
            var samResponse = new SamResponse();

            // When downloading is not permitted, the method returns the fresh SamResponse without
            // sending any request.
            if (await IsDownloadPermitted())
            {
                try
                {
                    // All three filter ids are always sent, including zeros, unlike LoadPaged,
                    // which adds only the positive ones.
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action", ACTION_GET_COUNT),
                        new KeyValuePair<string, string>("categoryId", categoryId.ToString()),
                        new KeyValuePair<string, string>("placeId", placeId.ToString()),
                        new KeyValuePair<string, string>("objectId", objectId.ToString())
                    };

                    samResponse = await RequestFactory.Create(RequestType.Default)
                        .Download<RInspectionMaintenanceLogsCount>(API_IDENTIFIER, parameters);
                }
                catch (Exception ex)
                {
                    // The exception is swallowed and only its message reaches the caller.
                    samResponse.Message = ex.Message;
                }
            }

            return samResponse;
        }

        /// <summary>
        ///     Requests all inspection maintenance log entries which are available within the spcified range (start - count)
        ///     from the server.
        /// </summary>
        /// <param name="start">The start of the entry-range which should be queried from the server.</param>
        /// <param name="count">The amount of entries which should be queried from the server.</param>
        /// <param name="objectId">Specifies for which object the logs should be queried. Ignored if parameter is 0.</param>
        /// <param name="categoryId">Specifies for which category the logs should be queried. Ignored if parameter is 0.</param>
        /// <param name="placeId">Specifies for which place the logs should be queried. Ignored if parameter is 0.</param> 
        /// <param name="removeDataBeforeWrite">
        ///     If this flag is set, all previously localized cached entries will be removed before the
        ///     new entries are written to the realm database.
        /// </param>
        /// <returns>A SamResponse containing the requested page of inspection maintenance log entries.</returns>
        public async Task<SamResponse> LoadPaged(int start, int count, int objectId = 0, int categoryId = 0, int placeId = 0, bool removeDataBeforeWrite = false)
        {
            var samResponse = new SamResponse();

            if (await IsDownloadPermitted())
            {
                try
                {
                    if (removeDataBeforeWrite)
                    {
                        // Both the cached pages and the cached detail entries are cleared before
                        // the request is sent. If the download below throws, they stay removed.
                        await DBManager.GetInstance().WriteAsync(r =>
                        {
                            r.RemoveAll<RInspectionMaintenanceLogsPaged>();
                            r.RemoveAll<RInspectionMaintenanceLogDetails>();
                        });
                    }

                    // Any objectId of 0 or below counts as no object filter, and the plain getAll
                    // action is used.
                    bool filterByObjectId = objectId > 0;
                    var parameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("action",
                            filterByObjectId ? ACTION_GET_ALL_BY_OBJECT_ID : ACTION_GET_ALL),
                        new KeyValuePair<string, string>("start", start.ToString()),
                        new KeyValuePair<string, string>("limit", count.ToString())
                    };

                    if (filterByObjectId)
                    {
                        parameters.Add(new KeyValuePair<string, string>("objectId", objectId.ToString()));
                    }

                    // Only one of these filters is ever sent, and the category wins. For example,
                    // categoryId 4 with placeId 7 sends only categoryId=4, and placeId 7 alone
                    // sends placeId=7.
                    if (categoryId > 0 || placeId > 0)
                    {
                        bool filterByCategory = categoryId > 0;
                        parameters.Add(new KeyValuePair<string, string>(filterByCategory ? "categoryId" : "placeId",
                            filterByCategory ? categoryId.ToString() : placeId.ToString()));
                    }

                    samResponse = await RequestFactory.Create(RequestType.Default)
                        .Download<RInspectionMaintenanceLogsPaged>(API_IDENTIFIER, parameters);
                }
                catch (Exception ex)
                {
                    samResponse.Message = ex.Message;
                }
            }

            return samResponse;
        }

        public async Task<SamResponse> Upload(string objectId, bool isQueueRequest = false)
        {
            var samResponse = new SamResponse() { Message = string.Empty, Success = false };
            var realm = DBManager.GetInstance();
            // The string objectId is used as the Realm primary key. If no matching detail is
            // stored, the method returns Success false with an empty message and contacts nothing.
            var maintenanceLogDetails = realm.Find<RInspectionMaintenanceLogDetails>(objectId);

            if (maintenanceLogDetails != null)
            {
                try
                {
                    // isQueueRequest is passed through to the permission check and also decides
                    // the fallback below.
                    if (await IsUploadPermitted(isQueueRequest))
                    {
                        // The whole Realm object is serialized with Newtonsoft defaults and sent
                        // as the single data parameter.
                        var serializedData = JsonConvert.SerializeObject(maintenanceLogDetails);

                        var parameters = new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("action", ACTION_UPDATE),
                            new KeyValuePair<string, string>("data", serializedData)
                        };

                        samResponse = await RequestFactory.Create(RequestType.Default)
                            .SetShouldRemoveDataBeforeWrite(false).Upload(API_IDENTIFIER, parameters);

                    }
                    else if (!isQueueRequest)
                    {
                        QueueManager.AddItem(maintenanceLogDetails, ACTION_UPDATE, API_IDENTIFIER);
                        samResponse.Message = Localize.GetString("added_to_queue");
                        // Queuing is reported as success so that callers treat the edit as
                        // accepted, although nothing was sent yet.
                        samResponse.Success = true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                    samResponse.Message = ex.Message;
                }
            }

            return samResponse;
        }
        #endregion

        #region utilities
        /// <summary>
        /// The id is the position in TypeLocalizations. A negative or too-large id gives an empty
        /// string instead of throwing.
        /// </summary>
        public string GetLocalizedType(int id)
        {
            return TypeLocalizations == null || id < 0 || id >= TypeLocalizations.Count
                ? string.Empty
                : TypeLocalizations[id];
        }

        /// <summary>
        /// Blank input returns 0, which is also the index of the first type. Text not found in the
        /// list returns -1 from IndexOf.
        /// </summary>
        public int GetTypeId(string localization)
        {
            return TypeLocalizations == null || string.IsNullOrWhiteSpace(localization)
                ? 0
                : TypeLocalizations.IndexOf(localization);
        }

        /// <summary>
        /// Same bounds rule as GetLocalizedType. With the default list, only ids 0 to 2 return a
        /// label.
        /// </summary>
        public string GetLocalizedStatus(int id)
        {
            return StatusLocalizations == null || id < 0 || id >= StatusLocalizations.Count
                ? string.Empty
                : StatusLocalizations[id];
        }

        /// <summary>
        /// Same mapping as GetTypeId: 0 for blank input, -1 for a label not in the list.
        /// </summary>
        public int GetStatusId(string localization)
        {
            return StatusLocalizations == null || string.IsNullOrWhiteSpace(localization)
                ? 0
                : StatusLocalizations.IndexOf(localization);
        }
        #endregion

        #region properties

        public List<string> TypeLocalizations
        {
            // Built from the configuration's maintenance types on first read and then cached.
            // Assigning null makes the next read fetch them again.
            get => typeLocalizations ?? (typeLocalizations = InspectionConfigurationManager.Instance.GetMaintenanceTypes().ToList());
            set => typeLocalizations = value;
        }
        
        public List<string> StatusLocalizations
        {
            get
            {
                if (statusLocalizations == null)
                {
                    // The trailing digit is cut off to get the key prefix. The string has 21
                    // characters, so Substring(0, 20) leaves "MaintenanceLogStatus".
                    var earliestStatus = "MaintenanceLogStatus0";
                    var boundary = earliestStatus.Length - 1;
                    earliestStatus = earliestStatus.Substring(0, boundary);

                    statusLocalizations = new List<String>();
                    // Builds exactly three entries from the label keys MaintenanceLogStatus0,
                    // MaintenanceLogStatus1 and MaintenanceLogStatus2, so list index equals status
                    // id.
                    for (int i = 0; i < 3; i++)
                    {
                        var localization =
                            LabelManager.Instance.GetLabel<RInspectionLabels>($"{earliestStatus}{i}", false);
                        statusLocalizations.Add(localization);
                    }
                }

                return statusLocalizations;
            }

            // Assigning null clears the cache, and the labels are looked up again on the next
            // read.
            set => statusLocalizations = value;
        }
        #endregion
    }
}
