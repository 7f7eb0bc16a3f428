/*
 * Turns a JSON array of beacons into RBeacon objects and stores them in the local Realm database,
 * reporting the outcome through WriteFinished. The Data setter must run first, because it fills
 * the list that SaveRealmData reads. Saving may first clear the stored objects of the caller's
 * type in its own committed transaction. It then derives each beacon's numeric and display fields
 * and adds every beacon in one asynchronous write.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Realms.Exceptions;
using quaveTix.Core;

namespace quaveTix.Manager.Api.Response.DownloadStrategy
{
    public class BeaconResponseStrategy : ResponseStrategy
    {
        private IList<RBeacon> dataList;

        public override string Data
        {
            set => dataList = JsonConvert.DeserializeObject<IList<RBeacon>>(value, new JsonSerializerSettings
            {
                Error = (sender, args) =>
                {
                    // Leaving Handled false makes Json.NET rethrow the error out of the setter, so
                    // dataList keeps its previous value.
                    CanProceed = false;
                    args.ErrorContext.Handled = false;
                }
            });
        }

        public override async Task SaveRealmData<T>()
        {
            try
            {
                var realm = DBManager.GetInstance();
                if (RemoveAllEntriesBeforeWrite)
                {
                    using var transaction = realm.BeginWrite();
                    // This clear commits before the add below, so if that later write fails the
                    // old entries are already gone.
                    realm.RemoveAll<T>();
                    transaction.Commit();
                }
                await realm.WriteAsync(tempRealm =>
                {
                    foreach (var data in dataList)
                    {
                        // A blank Minor or Major becomes 0; otherwise the text must parse, e.g.
                        // "12" gives 12, while "12a" throws FormatException, which none of the
                        // catch blocks handles.
                        data.MinorAsInt = string.IsNullOrWhiteSpace(data.Minor) ? 0 : int.Parse(data.Minor);
                        data.MajorAsInt = string.IsNullOrWhiteSpace(data.Major) ? 0 : int.Parse(data.Major);
                        // With label "Type" and value "Door" this yields "Type:\tDoor"; a blank
                        // value yields just "Type:".
                        data.RelationTypeStringChecked = !string.IsNullOrWhiteSpace(data.RelationTypeString) ? $"{data.RelationTypeLabel}:\t{data.RelationTypeString}" : $"{data.RelationTypeLabel}:{string.Empty}";
                        data.RelationObjectTitleChecked = !string.IsNullOrWhiteSpace(data.RelationObjectTitle) ? $"{data.RelationObjectLabel}:\t{data.RelationObjectTitle}" : $"{data.RelationObjectLabel}:{string.Empty}";
						// Only the exact text "1" links the beacon; null, blank or "0" give false.
						data.IsLinked = !string.IsNullOrWhiteSpace(data.HasActiveRelation) && data.HasActiveRelation.Equals("1");
                        // The true flag updates a stored beacon with the same primary key instead
                        // of failing on the duplicate.
                        tempRealm.Add(data, true);
                    }
                });
                WriteFinished?.Invoke(new SamResponse
                {
                    Success = true,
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
