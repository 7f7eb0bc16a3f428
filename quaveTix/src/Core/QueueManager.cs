using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Manager.Api.Response;
using quaveTix.Models;
using quaveTix.UI.Helper;
using Realms;
using Xamarin.Essentials;

namespace quaveTix.Core
{
    /// <summary>
    /// The offline upload queue and the forced offline mode.
    /// A manager whose upload is not permitted (offline, or forced offline mode on) calls AddItem
    /// with the Realm object it would have sent; the object itself stays in Realm and the queue
    /// keeps an RQueueItem that names it by class name and primary key. HandleQueue replays the
    /// items in the order they were added by calling the manager's upload again with
    /// isQueueRequest true (QueueManager.Replay.cs knows which call belongs to which class). An item
    /// is kept until its upload succeeded: a failed replay keeps it with its error message, and a
    /// successful one only marks it (UploadFinishedWithSuccess) until DeleteItems removes it.
    /// Attachments of a replayed object that fail to upload are listed on its item and keep it in
    /// the queue until they are uploaded (RetryAttachmentUpload) or deleted
    /// (DeleteRelatedAttachments).
    /// </summary>
    public static partial class QueueManager
    {
        private const string QUEUE_SETTINGS_OBJECT_ID = "RQueueSettings";
        private const string ACTION_CREATE = "create";

        /// <summary>
        /// Actions that change an object which a waiting "create" of the same object will send in
        /// full anyway, so they add no item of their own.
        /// </summary>
        private static readonly string[] ActionsFoldedIntoCreate = { "save", "update" };

        private static readonly SemaphoreSlim QueueLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Replays an item by the class name of its object; filled by RegisterReplayHandlers.
        /// </summary>
        private static readonly Dictionary<string, Func<RQueueItem, Task<SamResponse>>> ReplayHandlers =
            new Dictionary<string, Func<RQueueItem, Task<SamResponse>>>();

        /// <summary>
        /// Uploads the attachments still waiting for the object with the given id after its replay
        /// and returns the object ids of those that failed.
        /// </summary>
        private static Func<string, Task<List<string>>> _uploadRelatedAttachments;

        /// <summary>
        /// Uploads the attachments with the given object ids and returns the ids that failed.
        /// </summary>
        private static Func<IList<string>, Task<List<string>>> _uploadAttachments;

        /// <summary>
        /// Deletes the attachments with the given object ids (file and Realm entry).
        /// </summary>
        private static Action<IList<string>> _deleteAttachments;

        static QueueManager()
        {
            RegisterReplayHandlers();
        }

        /// <summary>
        /// Implemented in QueueManager.Replay.cs. Without that file every replay ends with an error
        /// and attachments are not uploaded or deleted.
        /// </summary>
        static partial void RegisterReplayHandlers();

        /// <summary>
        /// Called with the queue item before its upload starts.
        /// </summary>
        public static Action<RealmObject> LoadingIndicator { get; set; }

        /// <summary>
        /// Called with the queue item and whether its upload succeeded.
        /// </summary>
        public static Action<RealmObject, bool> UploadSucceeded { get; set; }

        /// <summary>
        /// Raised with the message of a replay that failed (HandleQueue stops at that item) or with
        /// the notice that there is no internet.
        /// </summary>
        public static event Action<string> OnError;

        /// <summary>
        /// The number of errors raised through OnError since it was last reset to 0.
        /// </summary>
        public static int testErrorCounter;

        #region forced offline mode

        /// <summary>
        /// True while the user has switched the app to offline use. False when the database cannot
        /// be read.
        /// </summary>
        public static bool IsForcedOfflineModeOn()
        {
            try
            {
                return GetQueueSettings(DBManager.GetInstance())?.ForcedOfflineModeOn ?? false;
            }
            catch (Exception e)
            {
                Logger.WriteLine("IsForcedOfflineModeOn: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Stores the forced offline mode; it lasts until it is switched off or the database is
        /// wiped (logout).
        /// </summary>
        public static void SetForcedOfflineMode(bool forcedOfflineModeOn)
        {
            try
            {
                var realm = DBManager.GetInstance();
                if (realm == null)
                {
                    Logger.WriteLine("SetForcedOfflineMode: no database");
                    return;
                }

                realm.Write(() =>
                {
                    var settings = GetQueueSettings(realm);
                    if (settings == null)
                    {
                        realm.Add(new RQueueSettings
                        {
                            objectId = QUEUE_SETTINGS_OBJECT_ID,
                            ForcedOfflineModeOn = forcedOfflineModeOn
                        }, true);
                    }
                    else
                    {
                        settings.ForcedOfflineModeOn = forcedOfflineModeOn;
                    }
                });

                Logger.WriteLine($"Forced offline mode {(forcedOfflineModeOn ? "on" : "off")}");
            }
            catch (Exception e)
            {
                Logger.WriteLine("SetForcedOfflineMode: " + e.Message);
            }
        }

        private static RQueueSettings GetQueueSettings(Realm realm)
        {
            if (realm == null)
            {
                return null;
            }

            return realm.Find<RQueueSettings>(QUEUE_SETTINGS_OBJECT_ID) ?? realm.All<RQueueSettings>().FirstOrDefault();
        }

        #endregion

        #region adding and listing

        /// <summary>
        /// Queues the upload of a stored Realm object. action is the request action and type the
        /// API identifier (MODULE) of the upload; both are kept for the replay. The object must
        /// already be stored in Realm (the replay reads it from there) and must have a primary
        /// key. A waiting item for the same object, action and type is reused instead of adding a
        /// second one, and a "save"/"update" of an object whose "create" is still waiting adds
        /// nothing, because the replay sends the object as it is stored then. Throws when the
        /// object cannot be queued.
        /// </summary>
        public static void AddItem(RealmObject realmObject, string action, string type)
        {
            if (realmObject == null)
            {
                throw new ArgumentNullException(nameof(realmObject));
            }

            var objectType = realmObject.GetType().Name;
            var objectId = GetPrimaryKeyValue(realmObject);
            if (string.IsNullOrWhiteSpace(objectId))
            {
                throw new InvalidOperationException($"{objectType} without a primary key value cannot be queued");
            }

            var realm = DBManager.GetInstance() ?? throw new InvalidOperationException("The database is not available");

            var displayName = ReadStringProperty(realmObject, "QueueItemTitle");
            if (string.IsNullOrWhiteSpace(displayName))
            {
                displayName = objectType;
            }

            var itemType = ReadStringProperty(realmObject, "QueueItemType");
            if (string.IsNullOrWhiteSpace(itemType))
            {
                itemType = objectType;
            }

            realm.Write(() =>
            {
                var waiting = realm.All<RQueueItem>()
                    .Where(i => !i.UploadFinishedWithSuccess &&
                                i.RealmObjectType == objectType &&
                                i.RealmObjectObjectId == objectId)
                    .ToList();

                var existing = waiting.FirstOrDefault(i => i.Action == action && i.ApiIdentifier == type);
                if (existing == null && ActionsFoldedIntoCreate.Contains(action))
                {
                    existing = waiting.FirstOrDefault(i => i.Action == ACTION_CREATE && i.ApiIdentifier == type);
                }

                if (existing != null)
                {
                    existing.ListDisplayName = displayName;
                    existing.LastErrorMessage = null;
                    return;
                }

                realm.Add(new RQueueItem
                {
                    ObjectId = Guid.NewGuid().ToString(),
                    RealmObjectType = objectType,
                    RealmObjectObjectId = objectId,
                    Action = action,
                    ApiIdentifier = type,
                    Created = DateTimeOffset.Now,
                    QueueItemType = itemType,
                    ListDisplayName = displayName,
                    UploadFinishedWithSuccess = false
                });
            });

            Logger.WriteLine($"Queued {objectType} {objectId}: {type} {action}");
        }

        /// <summary>
        /// The object ids of the stored objects of this Realm class that wait in the queue.
        /// </summary>
        public static HashSet<string> GetQueuedObjectIds(string realmObjectType)
        {
            return new HashSet<string>(GetNotUploadedQueueItems()
                .Where(i => !i.UploadFinishedWithSuccess && i.RealmObjectType == realmObjectType)
                .Select(i => i.RealmObjectObjectId));
        }

        /// <summary>
        /// The items still to be sent, oldest first: those not uploaded yet and those whose
        /// attachments failed. Empty when the database cannot be read.
        /// </summary>
        public static IEnumerable<RQueueItem> GetNotUploadedQueueItems()
        {
            try
            {
                var realm = DBManager.GetInstance();
                if (realm == null)
                {
                    return Enumerable.Empty<RQueueItem>();
                }

                return realm.All<RQueueItem>()
                    .Where(i => !i.UploadFinishedWithSuccess || i.HasFailedAttachments)
                    .OrderBy(i => i.Created)
                    .ToList();
            }
            catch (Exception e)
            {
                Logger.WriteLine("GetNotUploadedQueueItems: " + e.Message);
                return Enumerable.Empty<RQueueItem>();
            }
        }

        #endregion

        #region replay

        /// <summary>
        /// Sends the waiting items, oldest first. The first item that fails stops the run: it keeps
        /// its error message, and the later items wait for the next run (so an update is never sent
        /// before the create it depends on). For an item whose object was sent but whose
        /// attachments failed, only the attachments are tried again; they do not stop the run.
        /// Without internet nothing is tried. A failure is reported through OnError once the run
        /// has ended, so a handler may start the next run at once. A call while a run is going on
        /// returns at once.
        /// </summary>
        public static async Task HandleQueue()
        {
            if (!await QueueLock.WaitAsync(0))
            {
                Logger.WriteLine("HandleQueue: a run is already going on");
                return;
            }

            string errorMessage = null;
            try
            {
                var waiting = GetNotUploadedQueueItems().ToList();
                if (waiting.Any() && Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    errorMessage = Localize.GetString("not_connected_to_internet");
                    waiting.Clear();
                }

                foreach (var queueItem in waiting)
                {
                    if (!queueItem.IsValid)
                    {
                        continue;
                    }

                    if (queueItem.UploadFinishedWithSuccess)
                    {
                        await RetryAttachmentsAsync(queueItem.FailedAttachments.ToList(), queueItem.ObjectId);
                        continue;
                    }

                    errorMessage = await ReplayAsync(queueItem);
                    if (errorMessage != null)
                    {
                        break;
                    }
                }
            }
            finally
            {
                QueueLock.Release();
            }

            if (errorMessage != null)
            {
                ReportError(errorMessage);
            }
        }

        /// <summary>
        /// Sends one item; returns null on success, else the error message.
        /// </summary>
        private static async Task<string> ReplayAsync(RQueueItem queueItem)
        {
            var queueItemObjectId = queueItem.ObjectId;
            LoadingIndicator?.Invoke(queueItem);

            SamResponse response;
            try
            {
                if (ReplayHandlers.TryGetValue(queueItem.RealmObjectType ?? string.Empty, out var replay))
                {
                    response = await replay(queueItem) ?? new SamResponse();
                }
                else
                {
                    response = new SamResponse
                    {
                        Success = false,
                        Message = $"{queueItem.RealmObjectType}: no upload is known for this queue item"
                    };
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine($"Replay of {queueItem.RealmObjectType} {queueItem.RealmObjectObjectId}: {e}");
                response = new SamResponse { Success = false, Message = e.Message };
            }

            if (!response.Success)
            {
                var message = string.IsNullOrWhiteSpace(response.Message)
                    ? Localize.GetString("common_message_upload_error")
                    : response.Message;

                UpdateQueueItem(queueItemObjectId, item => item.LastErrorMessage = message);
                UploadSucceeded?.Invoke(queueItem, false);
                return message;
            }

            var failedAttachments = new List<string>();
            if (_uploadRelatedAttachments != null)
            {
                // Uploads that create an object answer with the object's new id; the attachments
                // are related to that one then.
                var relatedObjectId = string.IsNullOrWhiteSpace(response.ObjectId)
                    ? queueItem.RealmObjectObjectId
                    : response.ObjectId;
                try
                {
                    failedAttachments = await _uploadRelatedAttachments(relatedObjectId) ?? new List<string>();
                }
                catch (Exception e)
                {
                    Logger.WriteLine($"Attachments of {relatedObjectId}: {e.Message}");
                }
            }

            UpdateQueueItem(queueItemObjectId, item =>
            {
                item.UploadFinishedWithSuccess = true;
                item.LastErrorMessage = null;
                SetFailedAttachments(item, failedAttachments);
            });
            ClearDashboardQueuedFlag(queueItem.RealmObjectObjectId);

            UploadSucceeded?.Invoke(queueItem, true);
            return null;
        }

        #endregion

        #region attachments

        /// <summary>
        /// Uploads the failed attachments of a queue item again; those that fail again stay listed
        /// on the item. UploadSucceeded reports whether all of them are sent now.
        /// </summary>
        public static async Task RetryAttachmentUpload(IList<string> failedAttachments, string objectId)
        {
            // The list passed is usually the item's own, which is rewritten below.
            await RetryAttachmentsAsync(failedAttachments?.ToList() ?? new List<string>(), objectId);
        }

        /// <summary>
        /// Deletes the failed attachments of a queue item (files and Realm entries) and clears the
        /// list on the item, so the item leaves the queue once its object is sent.
        /// </summary>
        public static void DeleteRelatedAttachments(IList<string> failedAttachments, string objectId)
        {
            var attachmentIds = failedAttachments?.ToList() ?? new List<string>();
            if (_deleteAttachments == null)
            {
                Logger.WriteLine("DeleteRelatedAttachments: attachment handling is not available");
                return;
            }

            try
            {
                _deleteAttachments(attachmentIds);
            }
            catch (Exception e)
            {
                Logger.WriteLine("DeleteRelatedAttachments: " + e.Message);
                return;
            }

            UpdateQueueItem(objectId, item => SetFailedAttachments(item, new List<string>()));

            var queueItem = FindQueueItem(objectId);
            if (queueItem != null)
            {
                UploadSucceeded?.Invoke(queueItem, queueItem.UploadFinishedWithSuccess);
            }
        }

        private static async Task RetryAttachmentsAsync(List<string> attachmentIds, string queueItemObjectId)
        {
            var queueItem = FindQueueItem(queueItemObjectId);
            if (_uploadAttachments == null)
            {
                Logger.WriteLine("RetryAttachmentUpload: attachment handling is not available");
                return;
            }

            if (queueItem != null)
            {
                LoadingIndicator?.Invoke(queueItem);
            }

            List<string> stillFailing;
            try
            {
                stillFailing = attachmentIds.Any()
                    ? await _uploadAttachments(attachmentIds) ?? new List<string>()
                    : new List<string>();
            }
            catch (Exception e)
            {
                Logger.WriteLine("RetryAttachmentUpload: " + e.Message);
                stillFailing = attachmentIds;
            }

            UpdateQueueItem(queueItemObjectId, item => SetFailedAttachments(item, stillFailing));

            if (queueItem != null)
            {
                UploadSucceeded?.Invoke(queueItem, !stillFailing.Any() && queueItem.UploadFinishedWithSuccess);
            }
        }

        private static void SetFailedAttachments(RQueueItem item, IList<string> attachmentIds)
        {
            item.FailedAttachments.Clear();
            foreach (var attachmentId in attachmentIds.Distinct())
            {
                item.FailedAttachments.Add(attachmentId);
            }

            item.FailedAttachmentCount = item.FailedAttachments.Count;
            item.HasFailedAttachments = item.FailedAttachments.Count > 0;
        }

        #endregion

        #region removing

        /// <summary>
        /// With onlyUploaded true, removes the items that were sent completely (attachments
        /// included). With false, removes every item, sent or not: the waiting changes are
        /// discarded (the objects themselves stay in Realm).
        /// </summary>
        public static void DeleteItems(bool onlyUploaded)
        {
            try
            {
                var realm = DBManager.GetInstance();
                if (realm == null)
                {
                    return;
                }

                var items = realm.All<RQueueItem>().ToList()
                    .Where(i => !onlyUploaded || (i.UploadFinishedWithSuccess && !i.HasFailedAttachments))
                    .ToList();
                if (!items.Any())
                {
                    return;
                }

                var discardedObjectIds = items.Where(i => !i.UploadFinishedWithSuccess)
                    .Select(i => i.RealmObjectObjectId)
                    .ToList();

                realm.Write(() =>
                {
                    foreach (var item in items)
                    {
                        realm.Remove(item);
                    }
                });

                foreach (var objectId in discardedObjectIds)
                {
                    ClearDashboardQueuedFlag(objectId);
                }

                Logger.WriteLine($"Removed {items.Count} queue items");
            }
            catch (Exception e)
            {
                Logger.WriteLine("DeleteItems: " + e.Message);
            }
        }

        #endregion

        #region helpers

        private static void ReportError(string message)
        {
            testErrorCounter++;
            Logger.WriteLine("Queue: " + message);
            OnError?.Invoke(message);
        }

        private static RQueueItem FindQueueItem(string queueItemObjectId)
        {
            if (string.IsNullOrWhiteSpace(queueItemObjectId))
            {
                return null;
            }

            try
            {
                var item = DBManager.GetInstance()?.Find<RQueueItem>(queueItemObjectId);
                return item != null && item.IsValid ? item : null;
            }
            catch (Exception e)
            {
                Logger.WriteLine("FindQueueItem: " + e.Message);
                return null;
            }
        }

        private static void UpdateQueueItem(string queueItemObjectId, Action<RQueueItem> change)
        {
            try
            {
                var realm = DBManager.GetInstance();
                var item = realm?.Find<RQueueItem>(queueItemObjectId);
                if (item == null || !item.IsValid)
                {
                    return;
                }

                realm.Write(() => change(item));
            }
            catch (Exception e)
            {
                Logger.WriteLine("UpdateQueueItem: " + e.Message);
            }
        }

        /// <summary>
        /// The dashboard marks entries whose change waits in the queue (RDashboard.Queued); the
        /// mark goes once the change was sent or discarded.
        /// </summary>
        private static void ClearDashboardQueuedFlag(string objectId)
        {
            if (string.IsNullOrWhiteSpace(objectId))
            {
                return;
            }

            try
            {
                var realm = DBManager.GetInstance();
                var entries = realm?.All<RDashboard>()
                    .Where(d => d.Queued && d.DetailsObjectId == objectId)
                    .ToList();
                if (entries == null || !entries.Any())
                {
                    return;
                }

                realm.Write(() =>
                {
                    foreach (var entry in entries)
                    {
                        entry.Queued = false;
                    }
                });
            }
            catch (Exception e)
            {
                Logger.WriteLine("ClearDashboardQueuedFlag: " + e.Message);
            }
        }

        /// <summary>
        /// The value of the property marked [PrimaryKey] (else of ObjectId/objectId) as text.
        /// </summary>
        private static string GetPrimaryKeyValue(RealmObject realmObject)
        {
            var properties = realmObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var keyProperty = properties.FirstOrDefault(p => p.GetCustomAttribute<PrimaryKeyAttribute>() != null)
                              ?? properties.FirstOrDefault(p => p.Name == "ObjectId")
                              ?? properties.FirstOrDefault(p => p.Name == "objectId");

            return keyProperty?.GetValue(realmObject)?.ToString();
        }

        /// <summary>
        /// The value of a public string property found by name in any case, or null.
        /// </summary>
        private static string ReadStringProperty(object source, string propertyName)
        {
            try
            {
                var property = source?.GetType().GetProperty(propertyName,
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                return property != null && property.PropertyType == typeof(string)
                    ? (string)property.GetValue(source)
                    : null;
            }
            catch (Exception e)
            {
                Logger.WriteLine($"ReadStringProperty({propertyName}): {e.Message}");
                return null;
            }
        }

        #endregion
    }
}
