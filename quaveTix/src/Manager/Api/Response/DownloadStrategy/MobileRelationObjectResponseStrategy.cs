/*
 * Parses a mobile relation from JSON and fills in its Description from the related place,
 * inventory object or training instruction. It then stores the relation in the Realm database.
 * Data must be set before SaveRealmData runs, and SaveRealmData reports a missing parsed object as
 * a failure. For training relations, the stored RInstruction rows with the same utTid are replaced
 * by the new instruction in one write, and the relation is added in a second write. Results go to
 * callers through WriteFinished as a SamResponse, not as a return value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Realms;
using Realms.Exceptions;
using quaveTix.Core;
using quaveTix.Models.Training;

namespace quaveTix.Manager.Api.Response.DownloadStrategy
{
    public class MobileRelationObjectResponseStrategy : ResponseStrategy
    {
        private RMobileRelation dataObject;

        public override string Data
        {
            set => dataObject = JsonConvert.DeserializeObject<RMobileRelation>(value, new JsonSerializerSettings()
            {
                Error = delegate(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
                {
                    CanProceed = false;
                    // Leaving Handled false makes Json.NET rethrow after CanProceed is cleared, so
                    // the setter throws and dataObject keeps its previous value.
                    args.ErrorContext.Handled = false;
                }
            });
        }

        public override async Task SaveRealmData<TX>()
        {
            if (dataObject == null)
            {
                WriteFinished?.Invoke(new SamResponse
                {
                    Success = false,
                    Message = $"Response data object null"
                });
                return;
            }

            try
            {
                Realm r = DBManager.GetInstance();
                // The wipe of all TX objects is committed in its own transaction, so it stays in
                // place even if a later step fails.
                if (RemoveAllEntriesBeforeWrite)
                {
                    using (var transaction = r.BeginWrite())
                    {
                        r.RemoveAll<TX>();
                        transaction.Commit();
                    }
                }

                string relationObjectClassName = null;
                List<string> deprecatedObjectIds = null;
                RealmObject relationObject = null;
                
                // The comparison ignores case because both sides are lowercased. A null
                // RelationType matches no branch and leaves Description unchanged.
                if (dataObject.RelationType?.ToLower() == "Place".ToLower())
                {
                    var place = r.All<RPlace>().FirstOrDefault(p => p.pId == dataObject.RelationId);
                    if (place != null)
                    {
                        dataObject.Description = place.pName;
                    }
                }
                else if(dataObject.RelationType?.ToLower() == "Inventory".ToLower())
                {
                    // A null RelationJsonObject becomes an empty string, which deserializes to
                    // null and leaves Description null.
                    var inspObject = JsonConvert.DeserializeObject<RInspectionObject>(dataObject.RelationJsonObject?.ToString() ?? string.Empty);
                    dataObject.Description = inspObject?.Desc;
                }
                else if (dataObject.RelationType?.ToLower() == "training".ToLower())
                {
                    var instruction = JsonConvert.DeserializeObject<RInstruction>(dataObject.RelationJsonObject?.ToString() ?? string.Empty);
                    if (instruction != null)
                    {
                        dataObject.Description = instruction.utHeadline;
                        // A utId of "0" marks optional training, and RelationId then keeps its
                        // value. For example, utId "17" makes IsOptionalTraining false and sets
                        // RelationId to "17".
                        dataObject.IsOptionalTraining = instruction.utId == "0";

                        if (!dataObject.IsOptionalTraining)
                        {
                            dataObject.RelationId = instruction.utId;
                        }

                        // ToList materializes the Realm query so the ObjectId projection runs in
                        // memory. The IDs are collected before the write so the objects can be
                        // looked up by primary key inside it.
                        deprecatedObjectIds = r.All<RInstruction>()
                            .Where(i => i.utTid == instruction.utTid).ToList().Select(o => o.ObjectId).ToList();
                        
                        relationObject = instruction;
                        relationObjectClassName = "RInstruction";
                    }
                }

                await r.WriteAsync(delegate(Realm realm)
                {
                    if (deprecatedObjectIds != null && deprecatedObjectIds.Any() &&
                        !string.IsNullOrWhiteSpace(relationObjectClassName))
                    {
                        // Find looks up each object by class name and primary key, and IDs that no
                        // longer resolve are skipped.
                        foreach (var deprecatedObject in deprecatedObjectIds.Select(deprecatedObjectId =>
                            realm.DynamicApi.Find(relationObjectClassName, deprecatedObjectId)).Where(deprecatedObject => deprecatedObject != null))
                        {
                            realm.Remove(deprecatedObject);
                        }
                    }

                    if (relationObject != null)
                    {
                        realm.Add(relationObject);
                    }
                });
                
                // Because this is a separate transaction, a failure here leaves the instruction
                // changes from the first write committed.
                await r.WriteAsync(delegate(Realm realm)
                {
                    realm.Add(dataObject);
                });
                // ObjectId is read by reflection. If the property is missing or its value is null,
                // the response carries an empty string.
                var prop = dataObject?.GetType().GetProperty("ObjectId");
                string objectId = (string) prop?.GetValue(dataObject);
                WriteFinished?.Invoke(new SamResponse
                {
                    Success = true,
                    ObjectId = objectId ?? string.Empty
                });
                r = null;
            }
            catch (RealmInvalidTransactionException e)
            {
                // Only this exception and ArgumentException become failure responses. Any other
                // exception propagates through the returned Task.
                WriteFinished?.Invoke(new SamResponse()
                {
                    Success = false,
                    Message = e.Message
                });
            }
            catch (ArgumentException ex)
            {
                WriteFinished?.Invoke(new SamResponse()
                {
                    Success = false,
                    Message = ex.Message
                });
            }
        }
    }
}
