/*
 * Deserializes a JSON array into a list of TY Realm objects and writes them to the local database,
 * reporting the result through WriteFinished. The Data setter must run before SaveRealmData.
 * Saving may first clear all stored TX objects in a separate committed transaction. It may also
 * collect the items' ids by reflection before adding the whole list in one asynchronous write, and
 * the success response carries those ids.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Realms;
using Realms.Exceptions;
using quaveTix.Core;

namespace quaveTix.Manager.Api.Response.DownloadStrategy
{
    public class CommonResponseArrayStrategy<TY> : ResponseStrategy where TY: RealmObject
    {
        private IList<TY> dataList;

        public override string Data
        {
            set => dataList = JsonConvert.DeserializeObject<IList<TY>>(value, new JsonSerializerSettings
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
            try
            {
                var realm = DBManager.GetInstance();
                if (RemoveAllEntriesBeforeWrite)
                {
                    using var transaction = realm.BeginWrite();
                    // TX comes from the caller and is cleared independently of TY, the type that
                    // is added afterwards; the clear is committed even if the later write fails.
                    realm.RemoveAll<TX>();
                    transaction.Commit();
                }

                // Stays null when ShouldSaveSamIds is off, so the success response then carries
                // null SamIds rather than an empty list.
                IList<string> samIdsList = null;
                if (ShouldSaveSamIds)
                {
                    samIdsList = new List<string>();
                    foreach (var data in dataList)
                    {
                        // Looks for a public method named GetId on the runtime type; types without
                        // one contribute no id, and null results are skipped, so the list can be
                        // shorter than dataList.
                        var getIdMethod = data.GetType().GetMethod("GetId");
                        if (getIdMethod != null)
                        {
                            string idValue = (string)getIdMethod.Invoke(data, null);
                            if (idValue != null)
                            {
                                samIdsList.Add(idValue);
                            }
                        }
                    }
                }
                
                await realm.WriteAsync(tempRealm =>
                {
                    foreach (var data in dataList)
                    {
                        // With ShouldOverrideEntries false, an item whose primary key is already
                        // stored makes Realm throw instead of updating it, and the RealmException
                        // catch reports that as a failure.
                        tempRealm.Add(data, ShouldOverrideEntries);
                    }
                });
                WriteFinished?.Invoke(new SamResponse
                {
                    Success = true,
                    SamIds = samIdsList,
                });
            }
            catch (RealmInvalidTransactionException ex)
            {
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
            catch (ArgumentException ex)
            {
                WriteFinished?.Invoke(new SamResponse
                {
                    Success = false,
                    Message = ex.Message,
                });
            }
        }
    }
}
