using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using Realms;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.UI;
using quaveTix.UI.Helper;
using quaveTix.UI.Models;
using quaveTix.UI.Views.CustomViews;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quaveTix.Core
{
    /// <summary>
    /// The attachments (RAttachment) of measures, suggestions, quick entries, risk assessment nodes,
    /// inspections, places, surveys and trainings: loads their lists from the server, uploads new
    /// files, downloads, shows, renames and deletes them, queues what cannot be sent offline and
    /// keeps the attachment files on the device.
    /// </summary>
    public class AttachmentManager : RealmDataManager
    {
        public const string API_IDENTIFIER = "Attachment_Attachment";

        private const string ACTION_GET_ALL = "getAll";
        private const string ACTION_UPLOAD = "upload";
        private const string ACTION_GET_CONTENT = "getContent";
        private const string ACTION_UPDATE = "update";
        private const string ACTION_DELETE = "delete";

        /// <summary>
        /// Files collected in the clipboard (AttachmentOverviewListPage.Create), not yet given to an object.
        /// </summary>
        private const string CLIPBOARD_RELATION_TYPE = "app_common_temp";
        private const string RISK_ASSESSMENT_TEMP_RELATION_TYPE = "gbu_hazardreview_temp";
        private const string INSTRUCTION_RELATION_TYPE = "instruction_attachment";
        private const string USER_DOCUMENT_RELATION_TYPE = "user_document";

        /// <summary>
        /// A photo taken in the photo mode of AttachmentOverviewListPage; it is handed to its caller as a
        /// file and is no attachment of the object.
        /// </summary>
        public const string PhotoRelationType = "app_photo_temp";
        public const string InspectionRelationType = "inspection_detail";
        public const string InspectionChecklistCategoryRelationType = "inspection_checklist_category";
        public const string InspectionChecklistInventoryRelationType = "inspection_checklist_inventory";
        public const string InspectionObjectRelationType = "inspection_inventory";
        public const string InspectionMaintenanceLogType = "inspection_maintenance_log";

        /// <summary>
        /// Measure area (RMeasureDetail.area) to the list type of its attachments.
        /// </summary>
        public static readonly Dictionary<string, string> MeasureAttachmentRelationTypes = new Dictionary<string, string>
        {
            { "common", "measure_common" },
            { "gbu", "measure_gbu" },
            { "accident", "measure_accident" },
            { "kvp", "measure_kvp" },
            { "inspection", "measure_inspection" },
            { "survey", "measure_survey" },
            { "tmpSurvey", "measure_tmpSurvey" },
            { "legaldb", "measure_legaldb" },
            { "regulation", "measure_regulation" },
            { "customerLegal", "measure_customerLegal" }
        };

        public static readonly Dictionary<string, string> InspectionAttachmentRelationTypes = new Dictionary<string, string>
        {
            { "inspection", InspectionRelationType },
            { "inventory", InspectionObjectRelationType },
            { "checklistCategory", InspectionChecklistCategoryRelationType },
            { "checklistInventory", InspectionChecklistInventoryRelationType },
            { "maintenanceLog", InspectionMaintenanceLogType }
        };

        private static readonly string[] TempRelationTypes =
        {
            CLIPBOARD_RELATION_TYPE, PhotoRelationType, RISK_ASSESSMENT_TEMP_RELATION_TYPE
        };

        /// <summary>
        /// List type to the Realm class of the object the attachments belong to.
        /// </summary>
        private static readonly Dictionary<string, string> RelatedObjectTypes = new Dictionary<string, string>
        {
            { "kvp_user", "RSuggestion" },
            { "place_attachment", "RPlace" },
            { "gbu_hazardreview_detail", "RRiskAssessmentNode" },
            { "acc_entry_details", "RIncidentManagementQuickEntry" },
            { InspectionRelationType, "RInspectionDetails" },
            { InspectionChecklistCategoryRelationType, "RInspectionChecklistDetail" },
            { InspectionChecklistInventoryRelationType, "RInspectionChecklistDetail" },
            { InspectionObjectRelationType, "RInspectionObject" },
            { InspectionMaintenanceLogType, "RInspectionMaintenanceLogDetails" },
            { USER_DOCUMENT_RELATION_TYPE, nameof(RUser) }
        };

        /// <summary>
        /// Realm class to the property holding its server id, where that is not "id" or "Id".
        /// </summary>
        private static readonly Dictionary<string, string> ServerIdProperties = new Dictionary<string, string>
        {
            { "RSuggestion", "usId" },
            { "RPlace", "pId" }
        };

        private static volatile AttachmentManager _instance;
        private static readonly object SyncRoot = new object();

        private AttachmentManager()
        {
        }

        public static AttachmentManager Instance
        {
            get
            {
                if (_instance != null) return _instance;

                lock (SyncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new AttachmentManager();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// The list id under which survey answers park their attachments until the answers are sent:
        /// the Unix time plus the user id without its first digit, as MeasureManager does for survey
        /// measures. 0 without a user.
        /// </summary>
        public static int GetAttachmentSurveyTempAreaId()
        {
            var user = new UserManager().GetUser();
            if (user == null)
            {
                return 0;
            }

            return int.TryParse((DateTimeOffset.UtcNow.ToUnixTimeSeconds() + user.Id).ToString().Substring(1), out var areaId)
                ? areaId
                : 0;
        }

        #region reading

        public RAttachment GetAttachmentFromObjectId(string objectId)
        {
            if (string.IsNullOrWhiteSpace(objectId))
            {
                return null;
            }

            var attachment = DBManager.GetInstance()?.Find<RAttachment>(objectId);
            return attachment != null && attachment.IsValid ? attachment : null;
        }

        /// <summary>
        /// The attachments of an object, without those whose deletion is queued and without photos
        /// of the photo mode.
        /// </summary>
        public IEnumerable<RAttachment> GetAttachmentsFromRelatedObjectId(string relatedObjectId)
        {
            var realm = DBManager.GetInstance();
            if (realm == null || string.IsNullOrWhiteSpace(relatedObjectId))
            {
                return new List<RAttachment>();
            }

            return realm.All<RAttachment>()
                .Where(a => a.RelatedObjectId == relatedObjectId && !a.IsDeleted && a.RelatedType != PhotoRelationType)
                .ToList();
        }

        /// <summary>
        /// The attachments stored for a server object (list type and server id); none for id 0.
        /// </summary>
        public IEnumerable<RAttachment> GetAttachmentsFromRelatedId(string relatedId, string relatedType)
        {
            var realm = DBManager.GetInstance();
            if (realm == null || !int.TryParse(relatedId, out var id) || id == 0)
            {
                return new List<RAttachment>();
            }

            return realm.All<RAttachment>().Where(a => a.RelatedId == id && a.RelatedType == relatedType).ToList();
        }

        /// <summary>
        /// Whether the object has attachments added on this device that are not uploaded yet.
        /// </summary>
        public bool AreNotUploadedAttachmentsExistent(string relatedObjectId)
        {
            return GetAttachmentsFromRelatedObjectId(relatedObjectId).Any(IsWaitingForUpload);
        }

        /// <summary>
        /// Where the attachment's file is (or goes when downloaded): its local path, otherwise
        /// "&lt;content hash&gt;.&lt;extension&gt;" in the attachment folder.
        /// </summary>
        public string GetAttachmentFilePath(RAttachment attachment)
        {
            if (attachment == null)
            {
                return null;
            }

            if (!string.IsNullOrWhiteSpace(attachment.LocalPath))
            {
                return ToFullPath(attachment.LocalPath);
            }

            return GetDownloadPath(attachment);
        }

        /// <summary>
        /// The files of the clipboard and of other temporary attachments.
        /// </summary>
        public IEnumerable<string> GetTempAttachmentFiles()
        {
            var realm = DBManager.GetInstance();
            if (realm == null)
            {
                return new List<string>();
            }

            return realm.All<RAttachment>().ToList()
                .Where(IsTemp)
                .Select(a => string.IsNullOrWhiteSpace(a.LocalPath) ? null : ToFullPath(a.LocalPath))
                .Where(p => p != null && File.Exists(p))
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// The cached files of the attachment folder: every file except the database, the files of
        /// temporary attachments and those of attachments still waiting for their upload.
        /// </summary>
        public IEnumerable<string> GetAttachmentFiles()
        {
            var folder = CameraHelper.GetPictureFolderPath();
            var realm = DBManager.GetInstance();
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder) || realm == null)
            {
                return new List<string>();
            }

            var keep = new HashSet<string>(realm.All<RAttachment>().ToList()
                .Where(a => IsTemp(a) || IsWaitingForUpload(a))
                .Select(GetAttachmentFilePath)
                .Where(p => p != null)
                .Select(Path.GetFullPath));

            return Directory.GetFiles(folder)
                .Where(f => !Path.GetFileName(f).StartsWith("sam.realm", StringComparison.Ordinal) && !keep.Contains(Path.GetFullPath(f)))
                .ToList();
        }

        #endregion

        #region relating attachments to objects

        /// <summary>
        /// Gives the attachments to an object: its ObjectId and class, and the list type when one is
        /// given. The server id of the object is taken over while the attachment has none.
        /// </summary>
        public void AssignRelatedObjectIdToAttachments(IEnumerable<RAttachment> attachments, string relatedObjectId, Type relatedObjectType, string relatedType)
        {
            var realm = DBManager.GetInstance();
            var valid = attachments?.Where(a => a != null && a.IsValid).ToList();
            if (realm == null || valid == null || !valid.Any() || string.IsNullOrWhiteSpace(relatedObjectId))
            {
                return;
            }

            var typeName = relatedObjectType?.Name;
            var serverId = ReadServerId(realm, typeName, relatedObjectId);

            Write(realm, () =>
            {
                foreach (var attachment in valid)
                {
                    attachment.RelatedObjectId = relatedObjectId;
                    if (!string.IsNullOrWhiteSpace(typeName))
                    {
                        attachment.RelatedObjectType = typeName;
                    }

                    if (!string.IsNullOrWhiteSpace(relatedType))
                    {
                        attachment.RelatedType = relatedType;
                    }

                    if (attachment.RelatedId == 0 && serverId != 0)
                    {
                        attachment.RelatedId = serverId;
                    }

                    attachment.IsTmp = 0;
                }
            });
        }

        /// <summary>
        /// Relates attachments to the object with the given ObjectId. With fromServer the attachments
        /// are those of a reply that are about to be stored with their object (the caller's write
        /// transaction stores them); otherwise stored attachments are moved to the object.
        /// </summary>
        public void UpdateRelatedObjectIds(IEnumerable<RAttachment> attachments, string relatedObjectId, string relatedObjectType, bool fromServer)
        {
            var list = attachments?.Where(a => a != null).ToList();
            if (list == null || !list.Any())
            {
                return;
            }

            if (fromServer)
            {
                foreach (var attachment in list)
                {
                    attachment.RelatedObjectId = relatedObjectId;
                    attachment.RelatedObjectType = relatedObjectType;
                }

                return;
            }

            var realm = DBManager.GetInstance();
            if (realm == null)
            {
                return;
            }

            Write(realm, () =>
            {
                foreach (var attachment in list.Where(a => a.IsValid))
                {
                    attachment.RelatedObjectId = relatedObjectId;
                    attachment.RelatedObjectType = relatedObjectType;
                }
            });
        }

        /// <summary>
        /// Stores the attachments of a training page (TopicExecutionObject) as RAttachment rows of the
        /// topic and returns their ObjectIds; rows of other revisions of the topic are removed.
        /// </summary>
        public List<string> TopicExecutionAttachmentToRealmAttachment(IList<TopicExecutionObject.InstructionAttachment> attachments, int tid, string revisionDate)
        {
            var objectIds = new List<string>();
            var realm = DBManager.GetInstance();
            if (realm == null)
            {
                return objectIds;
            }

            var stale = realm.All<RAttachment>()
                .Where(a => a.RelatedType == INSTRUCTION_RELATION_TYPE && a.RelatedId == tid && a.TopicExecutionRevisionDate != revisionDate)
                .ToList();
            RemoveAttachmentData(stale);

            if (attachments == null)
            {
                return objectIds;
            }

            Write(realm, () =>
            {
                foreach (var pageAttachment in attachments.Where(a => a != null))
                {
                    var attachment = realm.All<RAttachment>().FirstOrDefault(a =>
                        a.RelatedType == INSTRUCTION_RELATION_TYPE && a.RelatedId == tid &&
                        a.GaId == pageAttachment.Id && a.TopicExecutionRevisionDate == revisionDate);

                    if (attachment == null)
                    {
                        attachment = realm.Add(new RAttachment
                        {
                            GaId = pageAttachment.Id,
                            RelatedId = tid,
                            RelatedType = INSTRUCTION_RELATION_TYPE,
                            TopicExecutionRevisionDate = revisionDate
                        });
                    }

                    attachment.Title = pageAttachment.Name;
                    attachment.FileLinkName = pageAttachment.Name;
                    attachment.FileSize = pageAttachment.FileSize;
                    attachment.ExtensionUnsafe = ToExtension(pageAttachment.FileType);
                    objectIds.Add(attachment.ObjectId);
                }
            });

            return objectIds;
        }

        #endregion

        #region loading

        /// <summary>
        /// Loads the attachments of a server object (list type and server id) and relates them to the
        /// object with the given ObjectId. With loadRemote (and a connection) the server's list replaces
        /// the stored one; otherwise, and offline, the attachments already stored for the object (e.g.
        /// from offline data) are related to it. Attachments added on this device are kept.
        /// </summary>
        public async Task<SamResponse> Load(string relatedObjectId, string relatedId, string listType, bool loadRemote = true)
        {
            var response = new SamResponse { Success = true, Message = string.Empty };
            var realm = DBManager.GetInstance();
            if (realm == null || string.IsNullOrWhiteSpace(relatedObjectId) || string.IsNullOrWhiteSpace(listType))
            {
                return new SamResponse { Success = false, Message = "No object to load attachments for" };
            }

            int.TryParse(relatedId, out var listId);

            try
            {
                if (loadRemote && listId != 0 && await IsDownloadPermitted())
                {
                    response = await DownloadList(realm, relatedObjectId, listType, listId);
                    if (!response.Success)
                    {
                        OnErrorOccured(response.Message);
                    }
                }

                if (listId != 0)
                {
                    LinkStoredAttachments(realm, relatedObjectId, listType, listId);
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine($"Loading attachments {listType} {listId}: {e}");
                response = new SamResponse { Success = false, Message = e.Message };
                OnErrorOccured(e.Message);
            }

            return response;
        }

        /// <summary>
        /// The documents of the signed-in user ("My documents"), loaded from the server when online.
        /// </summary>
        public async Task<IEnumerable<RAttachment>> LoadUserAttachments()
        {
            var user = new UserManager().GetUser();
            if (user == null)
            {
                return new List<RAttachment>();
            }

            await Load(user.ObjectId, user.Id.ToString(), USER_DOCUMENT_RELATION_TYPE, true);
            return GetAttachmentsFromRelatedObjectId(user.ObjectId);
        }

        /// <summary>
        /// Downloads the list; the server's copies stored before are replaced, except those with a
        /// change of their own waiting in the queue (the queue item points to them), and so are the
        /// copies uploaded from this device that the list now holds.
        /// </summary>
        private async Task<SamResponse> DownloadList(Realm realm, string relatedObjectId, string listType, int listId)
        {
            var before = realm.All<RAttachment>().ToList();
            var beforeIds = new HashSet<string>(before.Select(a => a.ObjectId));
            var oldCopies = before
                .Where(a => a.GaId != 0 && (a.RelatedObjectId == relatedObjectId || (a.RelatedType == listType && a.RelatedId == listId)))
                .ToList();

            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("action", ACTION_GET_ALL),
                new KeyValuePair<string, string>("listType", listType),
                new KeyValuePair<string, string>("listId", listId.ToString())
            };

            var response = await RequestFactory.Create(RequestType.Default)
                .SetShouldRemoveDataBeforeWrite(false)
                .Download<RAttachment>(API_IDENTIFIER, parameters);

            if (!response.Success)
            {
                return response;
            }

            var loaded = realm.All<RAttachment>().ToList()
                .Where(a => !beforeIds.Contains(a.ObjectId) && a.GaId != 0 && string.IsNullOrEmpty(a.RelatedObjectId) &&
                            (string.IsNullOrEmpty(a.RelatedType) || a.RelatedType == listType) &&
                            (a.RelatedId == 0 || a.RelatedId == listId))
                .ToList();
            var loadedHashes = new HashSet<string>(loaded.Select(a => a.Hash).Where(h => !string.IsNullOrEmpty(h)));
            var uploadedCopies = before
                .Where(a => a.IsValid && a.GaId == 0 && a.UploadSuccess && a.RelatedObjectId == relatedObjectId && loadedHashes.Contains(a.Hash))
                .ToList();

            var pendingGaIds = new HashSet<int>(oldCopies.Where(a => a.IsValid && (a.Queued || a.IsDeleted)).Select(a => a.GaId));
            var replaced = oldCopies.Where(a => a.IsValid && !pendingGaIds.Contains(a.GaId)).ToList();
            var duplicates = loaded.Where(a => pendingGaIds.Contains(a.GaId)).ToList();
            var localPaths = replaced
                .Where(a => !string.IsNullOrWhiteSpace(a.LocalPath) && File.Exists(ToFullPath(a.LocalPath)))
                .GroupBy(a => a.GaId)
                .ToDictionary(g => g.Key, g => g.First().LocalPath);
            var objectType = GetRelatedObjectType(listType);
            var uploadedQueueItems = GetOwnQueueItems(realm, uploadedCopies);

            Write(realm, () =>
            {
                foreach (var queueItem in uploadedQueueItems)
                {
                    realm.Remove(queueItem);
                }

                foreach (var attachment in replaced.Concat(duplicates).Concat(uploadedCopies))
                {
                    realm.Remove(attachment);
                }

                foreach (var attachment in loaded.Where(a => !pendingGaIds.Contains(a.GaId)))
                {
                    attachment.RelatedObjectId = relatedObjectId;
                    attachment.RelatedObjectType = objectType;
                    attachment.RelatedType = listType;
                    attachment.RelatedId = listId;
                    if (localPaths.TryGetValue(attachment.GaId, out var localPath))
                    {
                        attachment.LocalPath = localPath;
                    }
                }
            });

            return response;
        }

        /// <summary>
        /// Relates the stored server attachments of the list that belong to no object yet, one per
        /// server id.
        /// </summary>
        private void LinkStoredAttachments(Realm realm, string relatedObjectId, string listType, int listId)
        {
            var linkedGaIds = new HashSet<int>(realm.All<RAttachment>()
                .Where(a => a.RelatedObjectId == relatedObjectId && a.GaId != 0)
                .ToList()
                .Select(a => a.GaId));
            var candidates = realm.All<RAttachment>()
                .Where(a => a.RelatedType == listType && a.RelatedId == listId && a.GaId != 0)
                .ToList()
                .Where(a => string.IsNullOrEmpty(a.RelatedObjectId) && linkedGaIds.Add(a.GaId))
                .ToList();

            if (!candidates.Any())
            {
                return;
            }

            var objectType = GetRelatedObjectType(listType);
            Write(realm, () =>
            {
                foreach (var attachment in candidates)
                {
                    attachment.RelatedObjectId = relatedObjectId;
                    attachment.RelatedObjectType ??= objectType;
                }
            });
        }

        #endregion

        #region upload

        /// <summary>
        /// Uploads the attachments of the object that were added on this device and are not uploaded
        /// yet, showing the progress in gridP. With a view, attachments that could not be sent (no
        /// connection, failed upload) are queued on their own, unless the object itself waits in the
        /// queue (its replay sends them); without a view (the queue's own replay) they are left as
        /// they are.
        /// </summary>
        public async Task UploadAttachments(string relatedObjectId, Layout<View> gridP = null)
        {
            var attachments = GetAttachmentsFromRelatedObjectId(relatedObjectId).Where(IsWaitingForUpload).ToList();
            if (!attachments.Any())
            {
                return;
            }

            var failed = await UploadAll(attachments, gridP);
            if (!failed.Any() || gridP == null)
            {
                return;
            }

            if (QueueManager.GetNotUploadedQueueItems().Any(i => i.RealmObjectObjectId == relatedObjectId))
            {
                return;
            }

            var message = Localize.GetString("common_message_upload_error");
            foreach (var attachment in failed.Where(a => a.IsValid))
            {
                message = Queue(attachment, ACTION_UPLOAD).Message;
            }

            ShowToast($"{string.Join(", ", failed.Select(a => a.Title))}: {message}");
        }

        /// <summary>
        /// Sends what is waiting of each attachment: the file of one added on this device, the queued
        /// deletion or title change of one from the server. onFinished gets whether all of them went
        /// through and the ones that did not.
        /// </summary>
        public async Task UploadAttachments(List<RAttachment> attachments, Layout<View> loadingView, Action<bool, List<RAttachment>> onFinished)
        {
            var failed = await UploadAll(attachments?.Where(a => a != null).ToList() ?? new List<RAttachment>(), loadingView);
            onFinished?.Invoke(!failed.Any(), failed);
        }

        /// <summary>
        /// Returns the attachments that failed (all of them without a connection).
        /// </summary>
        private async Task<List<RAttachment>> UploadAll(List<RAttachment> attachments, Layout<View> loadingView)
        {
            var failed = new List<RAttachment>();
            if (!attachments.Any())
            {
                return failed;
            }

            if (!await IsUploadPermitted(false))
            {
                failed.AddRange(attachments);
                return failed;
            }

            var overlay = await ShowOverlay(loadingView, Localize.GetString("common_message_please_wait"));
            try
            {
                var number = 0;
                foreach (var attachment in attachments)
                {
                    number++;
                    if (!attachment.IsValid)
                    {
                        continue;
                    }

                    SetOverlayDetail(overlay, $"{Localize.GetString("common_label_attachment")} {number}/{attachments.Count}: {attachment.Title}");

                    SamResponse response;
                    try
                    {
                        response = await SendPendingChange(attachment);
                    }
                    catch (Exception e)
                    {
                        Logger.WriteLine($"Uploading attachment {attachment.Title}: {e}");
                        response = new SamResponse { Success = false, Message = e.Message };
                    }

                    if (!response.Success)
                    {
                        Logger.WriteLine($"Attachment {attachment.Title} not uploaded: {response.Message}");
                        failed.Add(attachment);
                    }
                }
            }
            finally
            {
                await HideOverlay(loadingView, overlay);
            }

            return failed;
        }

        private async Task<SamResponse> SendPendingChange(RAttachment attachment)
        {
            if (attachment.GaId != 0)
            {
                if (attachment.IsDeleted)
                {
                    return await DeleteAttachment(attachment, true);
                }

                return attachment.Queued
                    ? await UpdateAttachmentMetaInfo(attachment, true)
                    : new SamResponse { Success = true, Message = string.Empty };
            }

            if (attachment.UploadSuccess)
            {
                return new SamResponse { Success = true, Message = string.Empty };
            }

            return await UploadFile(attachment);
        }

        /// <summary>
        /// Sends the file (gzip-compressed, as part "gaFile") with the MD5 of its content.
        /// </summary>
        private async Task<SamResponse> UploadFile(RAttachment attachment)
        {
            var realm = DBManager.GetInstance();
            var listId = attachment.RelatedId != 0
                ? attachment.RelatedId
                : ReadServerId(realm, attachment.RelatedObjectType, attachment.RelatedObjectId);

            if (listId == 0 || string.IsNullOrWhiteSpace(attachment.RelatedType) || IsTemp(attachment))
            {
                return new SamResponse { Success = false, Message = $"{attachment.Title}: the object it belongs to is not uploaded yet" };
            }

            var path = GetAttachmentFilePath(attachment);
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                return new SamResponse { Success = false, Message = Localize.GetString("attachments_overview_page_file_not_found") };
            }

            var content = File.ReadAllBytes(path);
            var contentMD5 = RAttachment.MD5(content);
            var fileName = GetFileName(attachment, path);

            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("action", ACTION_UPLOAD),
                new KeyValuePair<string, string>("listType", attachment.RelatedType),
                new KeyValuePair<string, string>("listId", listId.ToString()),
                new KeyValuePair<string, string>("localPath", attachment.LocalPath),
                new KeyValuePair<string, string>("contentMD5", contentMD5),
                new KeyValuePair<string, string>("fileLinkName", fileName),
                new KeyValuePair<string, string>("title", string.IsNullOrWhiteSpace(attachment.Title) ? fileName : attachment.Title),
                new KeyValuePair<string, string>("gaFile", "file")
            };

            var response = await RequestFactory.Create(RequestType.File)
                .HandleFileUpload(API_IDENTIFIER, Compress(content), fileName, parameters);

            if (response.Success)
            {
                Write(realm, () =>
                {
                    attachment.RelatedId = listId;
                    attachment.Hash = contentMD5;
                    attachment.FileSize = content.Length;
                    attachment.UploadSuccess = true;
                    attachment.AlreadyHandled = true;
                    attachment.Queued = false;
                });
            }

            return response;
        }

        /// <summary>
        /// Sends the title of an attachment from the server; offline the change is queued (Message
        /// "added_to_queue") unless the call comes from the queue.
        /// </summary>
        public async Task<SamResponse> UpdateAttachmentMetaInfo(RAttachment attachment, bool isQueueRequest)
        {
            if (attachment == null || !attachment.IsValid)
            {
                return new SamResponse { Success = false, Message = "The attachment is no longer stored" };
            }

            if (await IsUploadPermitted(isQueueRequest))
            {
                var parameters = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("action", ACTION_UPDATE),
                    new KeyValuePair<string, string>("gaId", attachment.GaId.ToString()),
                    new KeyValuePair<string, string>("listType", attachment.RelatedType),
                    new KeyValuePair<string, string>("listId", attachment.RelatedId.ToString()),
                    new KeyValuePair<string, string>("title", attachment.Title)
                };

                var response = await RequestFactory.Create(RequestType.Default).Upload(API_IDENTIFIER, parameters);
                if (response.Success)
                {
                    Write(DBManager.GetInstance(), () => attachment.Queued = false);
                }

                return response;
            }

            return isQueueRequest
                ? new SamResponse { Success = false, Message = Localize.GetString("dl_manager_no_connection_to_network") }
                : Queue(attachment, ACTION_UPDATE);
        }

        /// <summary>
        /// Deletes an attachment from the server; offline the deletion is queued (Message
        /// "added_to_queue") unless the call comes from the queue. Only a deletion sent by the queue
        /// removes the attachment here; otherwise the caller removes it.
        /// </summary>
        public async Task<SamResponse> DeleteAttachment(RAttachment attachment, bool isQueueRequest)
        {
            if (attachment == null || !attachment.IsValid)
            {
                return new SamResponse { Success = false, Message = "The attachment is no longer stored" };
            }

            if (await IsUploadPermitted(isQueueRequest))
            {
                var parameters = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("action", ACTION_DELETE),
                    new KeyValuePair<string, string>("gaId", attachment.GaId.ToString()),
                    new KeyValuePair<string, string>("listType", attachment.RelatedType),
                    new KeyValuePair<string, string>("listId", attachment.RelatedId.ToString())
                };

                var response = await RequestFactory.Create(RequestType.Default)
                    .Upload<AttachmentDeleteResponse>(API_IDENTIFIER, parameters);
                if (response.Success && isQueueRequest)
                {
                    RemoveAttachmentData(new List<RAttachment> { attachment }, false);
                }

                return response;
            }

            return isQueueRequest
                ? new SamResponse { Success = false, Message = Localize.GetString("dl_manager_no_connection_to_network") }
                : Queue(attachment, ACTION_DELETE);
        }

        /// <summary>
        /// Queues the attachment on its own; the replay sends whatever is waiting of it then (see
        /// SendPendingChange), so one waiting item per attachment is enough.
        /// </summary>
        private SamResponse Queue(RAttachment attachment, string action)
        {
            try
            {
                var hasWaitingItem = QueueManager.GetNotUploadedQueueItems().Any(i =>
                    i.RealmObjectType == nameof(RAttachment) && i.RealmObjectObjectId == attachment.ObjectId && !i.UploadFinishedWithSuccess);
                if (!hasWaitingItem)
                {
                    QueueManager.AddItem(attachment, action, API_IDENTIFIER);
                }

                Write(DBManager.GetInstance(), () => attachment.Queued = true);
                return new SamResponse { Success = true, Message = Localize.GetString("added_to_queue"), ObjectId = attachment.ObjectId };
            }
            catch (Exception e)
            {
                Logger.WriteLine($"Queueing attachment {attachment.Title}: {e.Message}");
                return new SamResponse { Success = false, Message = Localize.GetString("queue_create_item_error") };
            }
        }

        #endregion

        #region download and display

        /// <summary>
        /// Downloads the files of the given attachments (progress in gridOverlay) and hands the local
        /// paths of those that arrived, by attachment ObjectId, to onDownloaded.
        /// </summary>
        public async Task DownloadAttachments(IEnumerable<string> attachmentObjectIds, Layout<View> gridOverlay, Action<Dictionary<string, string>> onDownloaded = null)
        {
            var localPaths = new Dictionary<string, string>();
            var attachments = (attachmentObjectIds ?? Enumerable.Empty<string>())
                .Select(GetAttachmentFromObjectId)
                .Where(a => a != null && !a.IsLink)
                .ToList();
            var failed = new List<string>();
            string message = null;

            var overlay = await ShowOverlay(gridOverlay, Localize.GetString("common_message_loading_data"));
            try
            {
                var realm = DBManager.GetInstance();
                var isPermitted = attachments.Any() && await IsDownloadPermitted();
                for (var i = 0; i < attachments.Count; i++)
                {
                    var attachment = attachments[i];
                    if (!isPermitted || attachment.GaId == 0)
                    {
                        failed.Add(attachment.Title);
                        message = isPermitted
                            ? Localize.GetString("attachments_overview_page_file_not_found")
                            : Localize.GetString("common_label_check_your_connection");
                        continue;
                    }

                    SetOverlayDetail(overlay, $"{attachment.Title} ({i + 1}/{attachments.Count})");
                    var path = GetDownloadPath(attachment);
                    var response = File.Exists(path)
                        ? new SamResponse { Success = true, FilePath = path }
                        : await RequestFactory.Create(RequestType.File).HandleFileDownload(API_IDENTIFIER, path,
                            new List<KeyValuePair<string, string>>
                            {
                                new KeyValuePair<string, string>("action", ACTION_GET_CONTENT),
                                new KeyValuePair<string, string>("gaId", attachment.GaId.ToString()),
                                new KeyValuePair<string, string>("listType", attachment.RelatedType),
                                new KeyValuePair<string, string>("listId", attachment.RelatedId.ToString())
                            });

                    if (response.Success)
                    {
                        var storedPath = ToStoredPath(response.FilePath ?? path);
                        Write(realm, () => attachment.LocalPath = storedPath);
                        localPaths[attachment.ObjectId] = storedPath;
                    }
                    else
                    {
                        failed.Add(attachment.Title);
                        message = response.Message;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine($"Downloading attachments: {e}");
                message = e.Message;
            }
            finally
            {
                await HideOverlay(gridOverlay, overlay);
            }

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                if (failed.Any() || (message != null && !localPaths.Any()))
                {
                    DependencyService.Get<IMessageHelper>()?.DisplayAlert(Localize.GetString("Error"),
                        $"{string.Join(", ", failed)}\n{message}", Localize.GetString("Ok"), string.Empty);
                }

                onDownloaded?.Invoke(localPaths);
            });
        }

        /// <summary>
        /// Opens a file or link: a link in the app's web view page, a file on iOS there too unless
        /// openInOtherApp, otherwise in the app the system picks for its type.
        /// </summary>
        public async Task ShowAttachment(Page page, string path, string mimeType, bool openInOtherApp)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                ShowError(Localize.GetString("attachments_overview_page_file_not_found"));
                return;
            }

            if (mimeType == MimeTypeHelper.LINK_MIME_TYPE)
            {
                await PushDisplayPage(page, path, true);
                return;
            }

            var fullPath = ToFullPath(path);
            if (!File.Exists(fullPath))
            {
                ShowError(Localize.GetString("attachments_overview_page_file_not_found"));
                return;
            }

            var fileIntent = DependencyService.Get<IHandleFileIntent>();
            if ((Device.RuntimePlatform == Device.iOS && !openInOtherApp) || fileIntent == null)
            {
                await PushDisplayPage(page, fullPath, false);
                return;
            }

            var type = string.IsNullOrWhiteSpace(mimeType) ? MimeTypeHelper.GetMimeType(Path.GetExtension(fullPath)) : mimeType;
            fileIntent.OpenExternalAppByMimeType(type, fullPath);
        }

        /// <summary>
        /// Opens the file or link; on iOS the user first chooses between the app and another app.
        /// </summary>
        public async Task ShowAttachmentWithOpenInSelection(Page page, string title, string filePath, string mimeType)
        {
            if (Device.RuntimePlatform != Device.iOS || mimeType == MimeTypeHelper.LINK_MIME_TYPE)
            {
                await ShowAttachment(page, filePath, mimeType, false);
                return;
            }

            var open = Localize.GetString("attachments_overview_page_action_sheet_open_file");
            var openIn = Localize.GetString("attachments_overview_page_action_sheet_open_file_in");
            var selected = new TaskCompletionSource<string>();
            DependencyService.Get<IMessageHelper>().DisplayActionSheet(title, Localize.GetString("Cancel"), null,
                new[] { open, openIn }, selection =>
                {
                    selected.TrySetResult(selection);
                });

            var choice = await selected.Task;
            if (choice == open || choice == openIn)
            {
                await ShowAttachment(page, filePath, mimeType, choice == openIn);
            }
        }

        private static async Task PushDisplayPage(Page page, string path, bool isLink)
        {
            var navigation = page?.Navigation ?? Application.Current?.MainPage?.Navigation;
            if (navigation == null)
            {
                return;
            }

            if (page?.Parent is NavigationPage)
            {
                await navigation.PushAsync(new AttachmentDisplayPage(path, isLink));
            }
            else
            {
                await navigation.PushModalAsync(new AttachmentDisplayPage(path, isLink, true, null));
            }
        }

        #endregion

        #region removing

        /// <summary>
        /// Deletes the file; true when it is gone (also when there was none).
        /// </summary>
        public bool TryToDeleteFile(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return true;
            }

            var fullPath = ToFullPath(path);
            try
            {
                if (File.Exists(fullPath))
                {
                    File.Delete(fullPath);
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.WriteLine($"Deleting {fullPath}: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Removes the attachments (of an object deleted on the server) with their files.
        /// </summary>
        public void DeleteAttachmentFromFileSystem(IEnumerable<RAttachment> attachments)
        {
            RemoveAttachmentData(attachments?.ToList() ?? new List<RAttachment>());
        }

        /// <summary>
        /// After the object's upload: removes its attachments that were uploaded from this device. Their
        /// files stay, named by content hash, so the server's copies loaded later find them.
        /// </summary>
        public void RemoveRealmAttachmentAfterUpload(string relatedObjectId)
        {
            var realm = DBManager.GetInstance();
            var uploaded = GetAttachmentsFromRelatedObjectId(relatedObjectId)
                .Where(a => a.GaId == 0 && a.UploadSuccess)
                .ToList();
            if (realm == null || !uploaded.Any())
            {
                return;
            }

            var ownQueueItems = GetOwnQueueItems(realm, uploaded);
            Write(realm, () =>
            {
                foreach (var queueItem in ownQueueItems)
                {
                    realm.Remove(queueItem);
                }

                foreach (var attachment in uploaded)
                {
                    realm.Remove(attachment);
                }
            });
        }

        /// <summary>
        /// Removes the clipboard, photo-mode and other temporary attachments with their files.
        /// </summary>
        public void RemoveTempAttachmentData()
        {
            var realm = DBManager.GetInstance();
            if (realm == null)
            {
                return;
            }

            RemoveAttachmentData(realm.All<RAttachment>().ToList().Where(IsTemp).ToList());
        }

        /// <summary>
        /// Deletes the cached attachment files (see GetAttachmentFiles); attachments from the server
        /// are downloaded again when opened.
        /// </summary>
        public void RemoveAttachments()
        {
            foreach (var file in GetAttachmentFiles())
            {
                TryToDeleteFile(file);
            }
        }

        /// <summary>
        /// Removes the attachments, their own queue items (unless the queue itself removes them) and
        /// their files (a file another attachment still waits to upload is kept).
        /// </summary>
        private void RemoveAttachmentData(List<RAttachment> attachments, bool removeQueueItems = true)
        {
            var realm = DBManager.GetInstance();
            var valid = attachments.Where(a => a != null && a.IsValid).ToList();
            if (realm == null || !valid.Any())
            {
                return;
            }

            var removedIds = new HashSet<string>(valid.Select(a => a.ObjectId));
            var filesInUse = new HashSet<string>(realm.All<RAttachment>().ToList()
                .Where(a => !removedIds.Contains(a.ObjectId) && IsWaitingForUpload(a))
                .Select(GetAttachmentFilePath)
                .Where(p => p != null));
            var files = valid.Select(GetAttachmentFilePath).Where(p => p != null && !filesInUse.Contains(p)).Distinct().ToList();
            var ownQueueItems = removeQueueItems ? GetOwnQueueItems(realm, valid) : new List<RQueueItem>();

            Write(realm, () =>
            {
                foreach (var queueItem in ownQueueItems)
                {
                    realm.Remove(queueItem);
                }

                foreach (var attachment in valid)
                {
                    realm.Remove(attachment);
                }
            });

            foreach (var file in files)
            {
                TryToDeleteFile(file);
            }
        }

        private static List<RQueueItem> GetOwnQueueItems(Realm realm, List<RAttachment> attachments)
        {
            var ids = new HashSet<string>(attachments.Select(a => a.ObjectId));
            return realm.All<RQueueItem>().ToList()
                .Where(i => i.RealmObjectType == nameof(RAttachment) && ids.Contains(i.RealmObjectObjectId))
                .ToList();
        }

        #endregion

        #region helpers

        private static bool IsTemp(RAttachment attachment)
        {
            return attachment.IsTmp == 1 || TempRelationTypes.Contains(attachment.RelatedType);
        }

        private static bool IsWaitingForUpload(RAttachment attachment)
        {
            return attachment.IsValid && attachment.GaId == 0 && !attachment.UploadSuccess && !attachment.IsDeleted && !IsTemp(attachment);
        }

        /// <summary>
        /// The Realm class of the objects whose attachments have this list type; null if unknown.
        /// </summary>
        private static string GetRelatedObjectType(string listType)
        {
            if (RelatedObjectTypes.TryGetValue(listType, out var objectType))
            {
                return objectType;
            }

            return MeasureAttachmentRelationTypes.ContainsValue(listType) ? "RMeasureDetail" : null;
        }

        /// <summary>
        /// "&lt;content hash&gt;.&lt;extension&gt;" in the attachment folder; without a hash the list
        /// type, list id, server id (and training revision) name the file.
        /// </summary>
        private static string GetDownloadPath(RAttachment attachment)
        {
            var name = attachment.Hash;
            if (string.IsNullOrWhiteSpace(name))
            {
                name = $"{attachment.RelatedType}_{attachment.RelatedId}_{attachment.GaId}";
                var revision = new string((attachment.TopicExecutionRevisionDate ?? string.Empty).Where(char.IsDigit).ToArray());
                if (revision.Length > 0)
                {
                    name += "_" + revision;
                }
            }

            var extension = (attachment.ExtensionChecked ?? string.Empty).Trim().TrimStart('.');
            return Path.Combine(CameraHelper.GetPictureFolderPath(), extension.Length > 0 ? name + "." + extension : name);
        }

        /// <summary>
        /// The name the file is sent under: the title, given the file's extension when it lacks one.
        /// </summary>
        private static string GetFileName(RAttachment attachment, string path)
        {
            var extension = Path.GetExtension(path);
            var name = string.IsNullOrWhiteSpace(attachment.Title) ? Path.GetFileName(path) : attachment.Title.Trim();
            return string.IsNullOrEmpty(extension) || name.EndsWith(extension, StringComparison.OrdinalIgnoreCase)
                ? name
                : name + extension;
        }

        /// <summary>
        /// The extension of a training attachment's file type, given as an extension or a MIME type.
        /// </summary>
        private static string ToExtension(string fileType)
        {
            if (string.IsNullOrWhiteSpace(fileType))
            {
                return null;
            }

            if (fileType.Contains("/"))
            {
                return MimeTypeHelper.Mappings.FirstOrDefault(m => m.Value == fileType).Key?.TrimStart('.');
            }

            return fileType.Trim().TrimStart('.');
        }

        /// <summary>
        /// iOS keeps file names relative to the documents folder, Android full paths.
        /// </summary>
        private static string ToFullPath(string path)
        {
            return Device.RuntimePlatform == Device.iOS && !Path.IsPathRooted(path)
                ? Path.Combine(FilePathManager.GetiOSDocumentsPath(), path)
                : path;
        }

        private static string ToStoredPath(string fullPath)
        {
            return Device.RuntimePlatform == Device.iOS ? Path.GetFileName(fullPath) : fullPath;
        }

        private static byte[] Compress(byte[] content)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
                {
                    gzip.Write(content, 0, content.Length);
                }

                return output.ToArray();
            }
        }

        /// <summary>
        /// The server id (list id) of the object with the given class and ObjectId; 0 if unknown.
        /// </summary>
        private static int ReadServerId(Realm realm, string typeName, string objectId)
        {
            if (realm == null || string.IsNullOrWhiteSpace(typeName) || string.IsNullOrWhiteSpace(objectId))
            {
                return 0;
            }

            try
            {
                var related = realm.DynamicApi.Find(typeName, objectId);
                if (related == null || !related.IsValid)
                {
                    return 0;
                }

                var names = ServerIdProperties.TryGetValue(typeName, out var name) ? new[] { name } : new[] { "id", "Id" };
                foreach (var propertyName in names)
                {
                    var value = related.GetType().GetProperty(propertyName)?.GetValue(related);
                    if (int.TryParse(value?.ToString(), out var id) && id > 0)
                    {
                        return id;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine($"Server id of {typeName} {objectId}: {e.Message}");
            }

            return 0;
        }

        private static void Write(Realm realm, Action action)
        {
            if (realm == null)
            {
                return;
            }

            if (realm.IsInTransaction)
            {
                action();
            }
            else
            {
                realm.Write(action);
            }
        }

        private static async Task<InfoOverlayView> ShowOverlay(Layout<View> parent, string infoText)
        {
            if (parent == null)
            {
                return null;
            }

            InfoOverlayView overlay = null;
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                overlay = new InfoOverlayView();
                overlay.ViewModel.InfoText = infoText;
                parent.Children.Add(overlay);
            });
            await Task.Delay(100);
            return overlay;
        }

        private static void SetOverlayDetail(InfoOverlayView overlay, string detailText)
        {
            if (overlay != null)
            {
                MainThread.BeginInvokeOnMainThread(() => overlay.ViewModel.DetailText = detailText);
            }
        }

        private static async Task HideOverlay(Layout<View> parent, InfoOverlayView overlay)
        {
            if (parent == null || overlay == null)
            {
                return;
            }

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                if (parent.Children.Contains(overlay))
                {
                    parent.Children.Remove(overlay);
                }
            });
        }

        private static void ShowToast(string message)
        {
            MainThread.BeginInvokeOnMainThread(() => DependencyService.Get<IMessageHelper>()?.DisplayToast(message, true));
        }

        private static void ShowError(string message)
        {
            MainThread.BeginInvokeOnMainThread(() => DependencyService.Get<IMessageHelper>()?.DisplayAlert(
                Localize.GetString("Error"), message, Localize.GetString("Ok"), string.Empty));
        }

        #endregion
    }
}
