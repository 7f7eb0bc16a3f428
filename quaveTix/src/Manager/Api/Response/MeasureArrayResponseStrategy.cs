/*
 * Turns a JSON array into measure detail objects and stores them in the shared Realm, reporting
 * the outcome through the inherited WriteFinished callback. Data must be set before SaveRealmData
 * runs. The method first clears old rows in one write, then adds the new list in a second,
 * asynchronous write. Realm or argument errors are reported as a failed SamResponse instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Realms;
using quaveTix.Core;
using quaveTix.Models.Measures;

namespace quaveTix.Manager.Api.Response
{
    public class MeasureArrayResponseStrategy : ResponseStrategy
    {
        IList<RMeasureDetail> dataList;
        public override string Data
        {
            set
            {
                // A parse error clears CanProceed and, being left unhandled, is rethrown out of
                // this setter, so dataList keeps its previous value.
                dataList = JsonConvert.DeserializeObject<IList<RMeasureDetail>>(value, new JsonSerializerSettings { Error = (sender, args) => { CanProceed = false; args.ErrorContext.Handled = false; } });
            }

        }

        public override async System.Threading.Tasks.Task SaveRealmData<TX>()
        {
            try
            {

                Realm realm = DBManager.GetInstance();
                List<string> samIds = new List<string>();

                // Either every stored TX row is removed, or only stored details that share an id
                // with an incoming item; in the first case samIds stays empty.
                if (RemoveAllEntriesBeforeWrite)
                {
                    using (var tr = realm.BeginWrite())
                    {
                        realm.RemoveAll<TX>();
                        tr.Commit();
                    }
                }
                else
                {
                    realm.Write(() =>
                    {
                        foreach (var measureDetail in dataList)
                        {
                            if (ShouldSaveSamIds)
                            {
                                samIds.Add(measureDetail.id.ToString());
                            }

                            // Example: incoming ids 5 and 7 remove each stored detail with id 5 or
                            // 7, cascading through MeasureManager, before the new copies are added
                            // below.
                            var entries = realm.All<RMeasureDetail>().Where(m => m.id == measureDetail.id);
                            foreach (var measureEntry in entries)                        {
                                MeasureManager.RemoveCascade(realm, measureEntry);
                            }
                        }
                    });
                }

                await realm.WriteAsync(tempRealm =>
                {
                    foreach (var data in dataList)
                    {
                        if (data.hasAttachments)
                        {
                            AttachmentManager.Instance.UpdateRelatedObjectIds(data.attachments, data.ObjectId, nameof(RMeasureDetail), true);
                        }
                        tempRealm.Add(data);
                    }
                });

                // samIds lists the incoming ids as strings only when ShouldSaveSamIds was set and
                // the else branch ran.
                WriteFinished?.Invoke(new SamResponse { Success = true, SamIds = samIds });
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
