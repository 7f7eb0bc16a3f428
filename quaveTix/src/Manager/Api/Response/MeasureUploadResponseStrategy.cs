/*
 * Takes the server's response to a single measure upload, replaces the local record named by
 * SingleObjectIdToDelete with the returned measure, and reports the result through WriteFinished.
 * The Data setter parses the JSON first. HandleUploadResponseData then moves the old record's
 * attachments to the returned measure's ObjectId, deletes that record, and adds the measure in an
 * asynchronous write. Realm and argument errors become a failed SamResponse.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Realms;
using quaveTix.Core;
using quaveTix.Models.Measures;

namespace quaveTix.Manager.Api.Response
{
    public class MeasureUploadResponseStrategy : ResponseStrategy
    {
        private RMeasureDetail measure;

        public override string Data
        {
            set
            {
                // On a parse error CanProceed is cleared and the exception is rethrown from the
                // setter, leaving measure unchanged.
                measure = JsonConvert.DeserializeObject<RMeasureDetail>(value, new JsonSerializerSettings { Error = (sender, args) => { CanProceed = false; args.ErrorContext.Handled = false; } });
            }
        }

        public override async System.Threading.Tasks.Task HandleUploadResponseData<TX>()
        {
            Realm realm;
            try
            {
                realm = DBManager.GetInstance();
                if (!string.IsNullOrWhiteSpace(SingleObjectIdToDelete))
                {
                    var objToDelete = realm.Find<RMeasureDetail>(SingleObjectIdToDelete);
                    // Find returns null when no row has that key, which fails this test and skips
                    // the removal.
                    if (objToDelete is RMeasureDetail)
                    {
                        var attachments = AttachmentManager.Instance.GetAttachmentsFromRelatedObjectId(objToDelete.ObjectId);
                        // Attachments of the old record are pointed at the new measure's ObjectId
                        // before the record itself is deleted.
                        AttachmentManager.Instance.UpdateRelatedObjectIds(attachments, measure.ObjectId, nameof(RMeasureDetail), false);

                        using (var tr = realm.BeginWrite())
                        {
                            realm.Remove(objToDelete);
                            tr.Commit();
                        }
                    }
                }

                await realm.WriteAsync(tempRealm =>
                {
                    if (measure.hasAttachments)
                    {
                        AttachmentManager.Instance.UpdateRelatedObjectIds(measure.attachments, measure.ObjectId, nameof(RMeasureDetail), true);
                        foreach (var attachment in measure.attachments)
                        {
                            // Stored attachments that match an incoming one on GaId, Hash and
                            // RelatedObjectId are removed, so only the copies inside
                            // measure.attachments remain once measure is added below.
                            var att = tempRealm.All<RAttachment>().FirstOrDefault(a => a.GaId == attachment.GaId && a.Hash == attachment.Hash && a.RelatedObjectId == attachment.RelatedObjectId);
                            if (att is RAttachment)
                            {
                                tempRealm.Remove(att);
                            }
                        }
                    }
                    tempRealm.Add(measure);
                });
                // The new measure's ObjectId is passed back in the response.
                WriteFinished?.Invoke(new SamResponse { Success = true, ObjectId = measure.ObjectId, Message = string.Empty });
            }
            catch (Realms.Exceptions.RealmInvalidTransactionException ex)
            {
                WriteFinished?.Invoke(new SamResponse { Success = false, Message = ex.Message });
            }
            catch (Realms.Exceptions.RealmException ex)
            {
                WriteFinished?.Invoke(new SamResponse { Success = false, Message = ex.Message });
            }
            catch (ArgumentException ex)
            {
                WriteFinished?.Invoke(new SamResponse { Success = false, Message = ex.Message });
            }

        }
    }
}
