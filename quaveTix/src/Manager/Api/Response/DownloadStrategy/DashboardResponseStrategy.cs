/*
 * Stores downloaded dashboard entries together with the detail object each one points to. Every
 * RDashboard carries a Type and a raw Details payload. SaveRealmData deserializes that payload
 * into the model for the type and adds it. It copies the model's ObjectId onto the entry, plus the
 * status label and color for trainings and measures, and then stores the entry. All of this runs
 * inside one asynchronous write, and success is reported only when that write finishes with no
 * caught failure; Data must be set first to fill dataList.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Realms.Exceptions;
using quaveTix.Core;
using quaveTix.Models;
using quaveTix.Models.Measures;
using quaveTix.Models.survey;
using quaveTix.Models.Training;

namespace quaveTix.Manager.Api.Response.DownloadStrategy
{
    public class DashboardResponseStrategy : ResponseStrategy
    {
        private IList<RDashboard> dataList;

        public override string Data
        {
            set => dataList = JsonConvert.DeserializeObject<IList<RDashboard>>(value, new JsonSerializerSettings
            {
                Error = (sender, args) =>
                {
                    CanProceed = false;
                    args.ErrorContext.Handled = false;
                }
            });
        }

        public override async Task SaveRealmData<TX>()
        {
            var realm = DBManager.GetInstance();
            // Set only at the end of the try block, so any caught failure leaves it false and
            // suppresses the success response.
            var saved = false;
            
            await realm.WriteAsync(tempRealm =>
            {
                try
                {
                    // A null dataList, from Data never being set or from a JSON null, throws here
                    // and ends up in the general catch below.
                    foreach (var data in dataList)
                    {
                        string detailsObjectIdFromData = null;
                        string detailStatusLabel = null;
                        string detailStatusColorHex = null;

                        // A Type other than the four below matches no case and leaves the id null,
                        // so the entry is skipped.
                        switch (data.Type)
                        {
                            case "training":
                            {
                                // A missing Details payload becomes an empty string, which
                                // Json.NET deserializes to null, so the case breaks without
                                // storing anything.
                                var jsonString = data.Details?.ToString() ?? string.Empty;
                                var detailsObject = JsonConvert.DeserializeObject<RInstruction>(jsonString);
                                if (detailsObject == null)
                                {
                                    break;
                                }
                                detailsObjectIdFromData = detailsObject.ObjectId;
                                detailStatusLabel = detailsObject.StatusLabel;
                                detailStatusColorHex = detailsObject.StatusColorHex;
                                tempRealm.Add(detailsObject);
                                break;
                            }
                            case "inspection":
                            {
                                var jsonString = data.Details?.ToString() ?? string.Empty;
                                var detailsObject = JsonConvert.DeserializeObject<RDashboardDetailsInspection>(jsonString);
                                if (detailsObject == null)
                                {
                                    break;
                                }
                                // Inspections and surveys supply only an id, so their entries get
                                // an empty status and the color "#000000".
                                detailsObjectIdFromData = detailsObject.ObjectId;
                                tempRealm.Add(detailsObject);
                                break;
                            }
                            case "measure":
                            {
                                var jsonString = data.Details?.ToString() ?? string.Empty;
                                // For measures, JSON nulls leave properties at their constructed
                                // defaults and unknown fields are skipped.
                                var detailsObject = JsonConvert.DeserializeObject<RMeasureDetail>(jsonString, new JsonSerializerSettings
                                {
                                    NullValueHandling = NullValueHandling.Ignore,
                                    MissingMemberHandling = MissingMemberHandling.Ignore
                                });
                                if (detailsObject == null)
                                {
                                    break;
                                }

                                detailsObjectIdFromData = detailsObject.ObjectId;
                                detailStatusLabel = detailsObject.DashboardStatusLabel;
                                detailStatusColorHex = detailsObject.DashboardStatusColorHex;
                                if (detailsObject.hasAttachments)
                                {
                                    // Called within the same open write, before the measure itself
                                    // is added.
                                    AttachmentManager.Instance.UpdateRelatedObjectIds(detailsObject.attachments, detailsObject.ObjectId, nameof(RMeasureDetail), true);
                                }
                                tempRealm.Add(detailsObject);
                                break;
                            }
                            case "survey":
                            {
                                var jsonString = data.Details?.ToString() ?? string.Empty;
                                var detailsObject = JsonConvert.DeserializeObject<RSurveyAssignment>(jsonString);
                                if (detailsObject == null)
                                {
                                    break;
                                }
                                detailsObjectIdFromData = detailsObject.ObjectId;
                                tempRealm.Add(detailsObject);
                                break;
                            }
                        }
                        // Only entries whose detail object produced a non-blank id are stored. For
                        // example, a "survey" whose details carry ObjectId "" leaves the entry
                        // out, while its detail object has still been added above.
                        if (!string.IsNullOrWhiteSpace(detailsObjectIdFromData))
                        {
                            data.DetailsObjectId = detailsObjectIdFromData;
                            data.Status = detailStatusLabel ?? string.Empty;
                            data.StatusColorHex = detailStatusColorHex ?? "#000000";
                            // Detail objects are added without the update flag, but the entry
                            // itself overwrites any stored entry with the same key.
                            tempRealm.Add(data, true);
                        }
                    }
                    // Success is raised only after the transaction has committed.
                    saved = true;
                }
                catch (RealmInvalidTransactionException ex)
                {
                    // Failures are caught inside the write callback, so the callback returns
                    // normally and any objects added before the failure are still written.
                    WriteFinished?.Invoke(new SamResponse
                    {
                        Success = false,
                        Message = ex.Message,
                    });
                }
                catch (RealmException ex)
                {
                    WriteFinished?.Invoke(new SamResponse
                    {
                        Success = false,
                        Message = ex.Message,
                    });
                }
                catch (System.Exception ex)
                {
                    WriteFinished?.Invoke(new SamResponse
                    {
                        Success = false,
                        Message = ex.Message,
                    });
                }
            });
            if (saved)
            {
                WriteFinished?.Invoke(new SamResponse
                {
                    Success = true,
                });
            }
        }
    }
}
