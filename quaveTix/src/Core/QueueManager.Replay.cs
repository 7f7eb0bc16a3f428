using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Manager;
using quaveTix.Manager.Api.Response;
using quaveTix.Manager.data;
using quaveTix.Manager.data.RiskAssessment;
using quaveTix.Models.CommunicationCenter;
using quaveTix.Models.IncidentManagement;
using quaveTix.Models.Measures;
using quaveTix.Models.RiskAssessment;
using quaveTix.Models.suggestion;
using quaveTix.Models.Training;
using quaveTix.UI.Helper;
using Realms;

namespace quaveTix.Core
{
    /// <summary>
    /// The replay of queued items: for each class of object that a manager queues (with
    /// QueueManager.AddItem), the upload call that sends it again with isQueueRequest true, read
    /// from the object as it is stored now. The attachment uploads of replayed objects go through
    /// AttachmentManager. This piece is separate from QueueManager.cs because it needs the
    /// managers; QueueManager.cs works without it.
    /// </summary>
    public static partial class QueueManager
    {
        /// <summary>
        /// The Realm class of InspectionMaintenanceLogManager's queued entries; the replay needs
        /// only its key, so the class itself is not referenced.
        /// </summary>
        private const string MAINTENANCE_LOG_DETAILS_CLASS = "RInspectionMaintenanceLogDetails";

        static partial void RegisterReplayHandlers()
        {
            ReplayHandlers[nameof(RMeasureDetail)] = ReplayMeasureAsync;
            ReplayHandlers[nameof(RSuggestion)] = ReplaySuggestionAsync;
            ReplayHandlers[MAINTENANCE_LOG_DETAILS_CLASS] = ReplayMaintenanceLogAsync;
            ReplayHandlers[nameof(RGroupConfirmationTmp)] = ReplayGroupConfirmationAsync;
            ReplayHandlers[nameof(RIncidentManagementQuickEntry)] = ReplayQuickEntryAsync;
            ReplayHandlers[nameof(RBeacon)] = ReplayBeaconAsync;
            ReplayHandlers[nameof(RRiskAssessmentNode)] = ReplayRiskAssessmentNodeAsync;
            ReplayHandlers[nameof(RCommunicationCenterTask)] = ReplayCommunicationCenterTaskAsync;
            ReplayHandlers[nameof(RAttachment)] = ReplayAttachmentAsync;
            ReplayHandlers[nameof(RInspectionChecklistDetail)] = ReplayInspectionChecklistAsync;
            ReplayHandlers[nameof(RInspectionDetails)] = ReplayInspectionAsync;
            ReplayHandlers[nameof(RInspectionObject)] = ReplayInspectionObjectAsync;
            ReplayHandlers[nameof(RInspectionObjectImage)] = ReplayInspectionObjectImageAsync;

            _uploadRelatedAttachments = UploadRelatedAttachmentsAsync;
            _uploadAttachments = UploadAttachmentsAsync;
            _deleteAttachments = DeleteAttachments;
        }

        #region replay per class

        /// <summary>
        /// MeasureManager.Update with the queued action ("create", "save" or "remove").
        /// </summary>
        private static async Task<SamResponse> ReplayMeasureAsync(RQueueItem item)
        {
            if (FindQueuedObject<RMeasureDetail>(item) == null)
            {
                return ObjectMissing(item);
            }

            return await MeasureManager.Instance.Update(item.RealmObjectObjectId, item.Action, null, true);
        }

        /// <summary>
        /// SuggestionManager.Upload, handing over the attachments not uploaded yet as the suggestion
        /// page does; the manager relates them to the suggestion the server returns.
        /// </summary>
        private static async Task<SamResponse> ReplaySuggestionAsync(RQueueItem item)
        {
            if (FindQueuedObject<RSuggestion>(item) == null)
            {
                return ObjectMissing(item);
            }

            IEnumerable<RAttachment> attachments = Enumerable.Empty<RAttachment>();
            if (AttachmentManager.Instance.AreNotUploadedAttachmentsExistent(item.RealmObjectObjectId))
            {
                attachments = AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(item.RealmObjectObjectId);
            }

            return await SuggestionManager.Instance.Upload(item.RealmObjectObjectId, attachments, true);
        }

        /// <summary>
        /// InspectionMaintenanceLogManager.Upload; a log entry that is no longer stored comes back
        /// as a failed upload.
        /// </summary>
        private static async Task<SamResponse> ReplayMaintenanceLogAsync(RQueueItem item)
        {
            return await InspectionMaintenanceLogManager.Instance.Upload(item.RealmObjectObjectId, true);
        }

        /// <summary>
        /// InstructionGroupConfirmationManager.UploadData. The stored confirmation exists only for
        /// the queue, so it is removed once it was sent.
        /// </summary>
        private static async Task<SamResponse> ReplayGroupConfirmationAsync(RQueueItem item)
        {
            var confirmation = FindQueuedObject<RGroupConfirmationTmp>(item);
            if (confirmation == null)
            {
                return ObjectMissing(item);
            }

            var response = await InstructionGroupConfirmationManager.Instance.UploadData(confirmation, true);
            if (response.Success)
            {
                try
                {
                    var realm = DBManager.GetInstance();
                    var sent = realm?.Find<RGroupConfirmationTmp>(item.RealmObjectObjectId);
                    if (sent != null && sent.IsValid)
                    {
                        realm.Write(() => realm.Remove(sent));
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteLine("Removing the sent group confirmation: " + e.Message);
                }
            }

            return response;
        }

        /// <summary>
        /// IncidentManagementManager.UploadQuickEntry (which throws on a failed upload; the queue
        /// turns that into a failed item).
        /// </summary>
        private static async Task<SamResponse> ReplayQuickEntryAsync(RQueueItem item)
        {
            var quickEntry = FindQueuedObject<RIncidentManagementQuickEntry>(item);
            if (quickEntry == null)
            {
                return ObjectMissing(item);
            }

            return await IncidentManagementManager.Instance.UploadQuickEntry(quickEntry, true);
        }

        /// <summary>
        /// BeaconManager.Update with the relation stored on the beacon.
        /// </summary>
        private static async Task<SamResponse> ReplayBeaconAsync(RQueueItem item)
        {
            var beacon = FindQueuedObject<RBeacon>(item);
            if (beacon == null)
            {
                return ObjectMissing(item);
            }

            return await BeaconManager.Instance.Update(item.RealmObjectObjectId, beacon.RelationType,
                beacon.RelationId, true);
        }

        /// <summary>
        /// RiskAssessmentNodeManager.SaveRiskRating with the rating stored on the node, or
        /// SaveDescription with the description stored on the node, by the queued action.
        /// </summary>
        private static async Task<SamResponse> ReplayRiskAssessmentNodeAsync(RQueueItem item)
        {
            var node = FindQueuedObject<RRiskAssessmentNode>(item);
            if (node == null)
            {
                return ObjectMissing(item);
            }

            if (IsQueuedAction(item, RiskAssessmentNodeManager.REQUEST_SAVE_RISK_RATING))
            {
                int.TryParse(node.id, out var nodeId);
                return await RiskAssessmentNodeManager.Instance.SaveRiskRating(nodeId, node.probabilityId,
                    node.impactId, node.frequenceId, true);
            }

            if (IsQueuedAction(item, RiskAssessmentNodeManager.REQUEST_SAVE_DESCRIPTION))
            {
                // The node carries the description entered offline; without one nothing is sent,
                // so an empty text never overwrites the server's.
                var description = ReadStringProperty(node, "description");
                if (description == null)
                {
                    return new SamResponse
                    {
                        Success = false,
                        Message = $"{item.ListDisplayName}: no description is stored for the queued node"
                    };
                }

                return await RiskAssessmentNodeManager.Instance.SaveDescription(node.id, description, true);
            }

            return UnknownAction(item);
        }

        /// <summary>
        /// CommunicationCenterManager.UploadConfirmTask with the answer stored on the task. The
        /// request follows from the task's kind, so the action and type recorded with the item (in
        /// differing order by the callers) are not needed.
        /// </summary>
        private static async Task<SamResponse> ReplayCommunicationCenterTaskAsync(RQueueItem item)
        {
            var task = FindQueuedObject<RCommunicationCenterTask>(item);
            if (task == null)
            {
                return ObjectMissing(item);
            }

            return await CommunicationCenterManager.Instance.UploadConfirmTask(item.RealmObjectObjectId,
                task.IsConfirmed, task.IsFeedbackConfirmed, true);
        }

        /// <summary>
        /// An attachment queued on its own; one already sent with its object counts as done.
        /// </summary>
        private static async Task<SamResponse> ReplayAttachmentAsync(RQueueItem item)
        {
            var attachment = FindQueuedObject<RAttachment>(item);
            if (attachment == null)
            {
                return ObjectMissing(item);
            }

            if (attachment.UploadSuccess)
            {
                return new SamResponse { Success = true, ObjectId = item.RealmObjectObjectId };
            }

            var failed = await UploadAttachmentsAsync(new List<string> { item.RealmObjectObjectId });
            return failed.Any()
                ? new SamResponse { Success = false, Message = Localize.GetString("common_message_upload_error") }
                : new SamResponse { Success = true, ObjectId = item.RealmObjectObjectId };
        }

        #endregion

        #region attachments

        /// <summary>
        /// After the replay of an object: uploads its attachments that are not uploaded yet, as the
        /// pages do after their own upload, and returns those still not uploaded afterwards
        /// (attachments that came from the server, i.e. have a server id, are not counted).
        /// </summary>
        private static async Task<List<string>> UploadRelatedAttachmentsAsync(string relatedObjectId)
        {
            if (!AttachmentManager.Instance.AreNotUploadedAttachmentsExistent(relatedObjectId))
            {
                return new List<string>();
            }

            await AttachmentManager.Instance.UploadAttachments(relatedObjectId, null);

            if (!AttachmentManager.Instance.AreNotUploadedAttachmentsExistent(relatedObjectId))
            {
                return new List<string>();
            }

            IEnumerable<RAttachment> attachments = AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(relatedObjectId);
            return attachments
                .Where(a => a != null && a.IsValid && !a.UploadSuccess && a.GaId == 0)
                .Select(a => a.ObjectId)
                .ToList();
        }

        /// <summary>
        /// Uploads the stored attachments with these object ids and returns the ids that failed.
        /// Ids no longer stored are dropped.
        /// </summary>
        private static async Task<List<string>> UploadAttachmentsAsync(IList<string> attachmentIds)
        {
            var realm = DBManager.GetInstance();
            var attachments = attachmentIds
                .Select(id => realm?.Find<RAttachment>(id))
                .Where(a => a != null && a.IsValid)
                .ToList();
            if (!attachments.Any())
            {
                return new List<string>();
            }

            List<string> failed = null;
            await AttachmentManager.Instance.UploadAttachments(attachments, null, (success, failedAttachments) =>
            {
                failed = success
                    ? new List<string>()
                    : (failedAttachments ?? attachments).Where(a => a != null).Select(a => a.ObjectId).ToList();
            });

            // Without a report from the upload, what is not marked as uploaded counts as failed.
            return failed ?? attachments.Where(a => a.IsValid && !a.UploadSuccess).Select(a => a.ObjectId).ToList();
        }

        /// <summary>
        /// Removes the attachments with these object ids: the local file (when its path is stored),
        /// the Realm entry and a queue item of its own.
        /// </summary>
        private static void DeleteAttachments(IList<string> attachmentIds)
        {
            var realm = DBManager.GetInstance();
            if (realm == null || attachmentIds == null || !attachmentIds.Any())
            {
                return;
            }

            var attachments = attachmentIds
                .Select(id => realm.Find<RAttachment>(id))
                .Where(a => a != null && a.IsValid)
                .ToList();

            foreach (var attachment in attachments)
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(attachment.LocalPath) && File.Exists(attachment.LocalPath))
                    {
                        File.Delete(attachment.LocalPath);
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteLine($"Deleting {attachment.LocalPath}: {e.Message}");
                }
            }

            var ownQueueItems = realm.All<RQueueItem>().ToList()
                .Where(i => i.RealmObjectType == nameof(RAttachment) && attachmentIds.Contains(i.RealmObjectObjectId))
                .ToList();

            realm.Write(() =>
            {
                foreach (var attachment in attachments)
                {
                    realm.Remove(attachment);
                }

                foreach (var queueItem in ownQueueItems)
                {
                    realm.Remove(queueItem);
                }
            });
        }

        /// <summary>
        /// InspectionChecklistsManager.Upload with the one queued task.
        /// </summary>
        private static async Task<SamResponse> ReplayInspectionChecklistAsync(RQueueItem item)
        {
            if (FindQueuedObject<RInspectionChecklistDetail>(item) == null)
            {
                return ObjectMissing(item);
            }

            return await InspectionChecklistsManager.Instance.Upload(item.RealmObjectObjectId, true);
        }

        /// <summary>
        /// InspectionManager.Upload; queued after the checklist tasks of the inspection, so it is
        /// sent after them.
        /// </summary>
        private static async Task<SamResponse> ReplayInspectionAsync(RQueueItem item)
        {
            if (FindQueuedObject<RInspectionDetails>(item) == null)
            {
                return ObjectMissing(item);
            }

            return await InspectionManager.Instance.Upload(item.RealmObjectObjectId, true);
        }

        /// <summary>
        /// InspectionObjectManager.Upload of the edited object.
        /// </summary>
        private static async Task<SamResponse> ReplayInspectionObjectAsync(RQueueItem item)
        {
            if (FindQueuedObject<RInspectionObject>(item) == null)
            {
                return ObjectMissing(item);
            }

            return await InspectionObjectManager.Instance.Upload(item.RealmObjectObjectId, true);
        }

        /// <summary>
        /// InspectionObjectManager.UploadQueuedImage; the stored photo entry is removed once sent.
        /// </summary>
        private static async Task<SamResponse> ReplayInspectionObjectImageAsync(RQueueItem item)
        {
            if (FindQueuedObject<RInspectionObjectImage>(item) == null)
            {
                return ObjectMissing(item);
            }

            return await InspectionObjectManager.Instance.UploadQueuedImage(item.RealmObjectObjectId, true);
        }

        #endregion

        #region helpers

        private static T FindQueuedObject<T>(RQueueItem item) where T : RealmObject
        {
            var stored = DBManager.GetInstance()?.Find<T>(item.RealmObjectObjectId);
            return stored != null && stored.IsValid ? stored : null;
        }

        /// <summary>
        /// Whether the item was queued with this action (also when a caller passed action and type
        /// the other way round).
        /// </summary>
        private static bool IsQueuedAction(RQueueItem item, string action)
        {
            return item.Action == action || item.ApiIdentifier == action;
        }

        private static SamResponse ObjectMissing(RQueueItem item)
        {
            return new SamResponse
            {
                Success = false,
                Message = $"{item.ListDisplayName}: the queued {item.RealmObjectType} is no longer stored"
            };
        }

        private static SamResponse UnknownAction(RQueueItem item)
        {
            return new SamResponse
            {
                Success = false,
                Message = $"{item.ListDisplayName}: no upload is known for {item.RealmObjectType} action {item.Action}"
            };
        }

        #endregion
    }
}
