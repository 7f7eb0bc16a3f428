/*
 * Deserializes a single JSON object into a TY Realm object and stores it, reporting the result and
 * the stored object's ObjectId through WriteFinished. Data must be set before SaveRealmData runs.
 * Before the write, saving either clears every stored TX object or, when SingleObjectIdToDelete is
 * set, removes just that one object. Each of these runs in its own committed transaction.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Realms;
using Realms.Exceptions;
using quaveTix.Core;
using quaveTix.Models.survey;
using quaveTix.UI.Helper;

namespace quaveTix.Manager.Api.Response.DownloadStrategy
{
    public class CommonResponseObjectStrategy<TY> : ResponseStrategy where TY: RealmObject
    {
        private TY dataObject;
        
        public override string Data
        {
            set
            {
                var nullValueHandling = NullValueHandling.Include;
                // For RSurveyDetailRoot, JSON nulls are skipped, so properties keep the values
                // they were constructed with instead of being set to null.
                if (typeof(TY) == typeof(RSurveyDetailRoot))
                {
                    nullValueHandling = NullValueHandling.Ignore;
                }
                dataObject = JsonConvert.DeserializeObject<TY>(value, new JsonSerializerSettings
                {
                    Error = (sender, args) =>
                    {
                        CanProceed = false;
                        // After the error's path, message and original object are logged, Json.NET
                        // rethrows it out of the setter because it stays unhandled.
                        args.ErrorContext.Handled = false;
                        Logger.WriteLine(args.ErrorContext.Path + $" {args.ErrorContext.Error}" + $" {args.ErrorContext.OriginalObject}");
                    },
                    NullValueHandling = nullValueHandling
                });
            }
        }

        public override async Task SaveRealmData<TX>()
        {
            try
            {
                var realm = DBManager.GetInstance();
                if (RemoveAllEntriesBeforeWrite)
                {
                    using var transaction = realm.BeginWrite();
                    realm.RemoveAll<TX>();
                    transaction.Commit();
                }
                else if (!string.IsNullOrWhiteSpace(SingleObjectIdToDelete))
                {
                    using var transaction = realm.BeginWrite();
                    // Looks the object up by primary key. A missing object throws a plain
                    // Exception, which neither catch block handles, and the uncommitted
                    // transaction is rolled back on disposal.
                    var deleteSingleDataObject = realm.Find<TX>(SingleObjectIdToDelete);
                    if (deleteSingleDataObject == null)
                    {
                        throw new Exception("Could not delete realm object before write");
                    }
                    realm.Remove(deleteSingleDataObject);
                    transaction.Commit();
                }
                await realm.WriteAsync(tempRealm =>
                {
                    // Added without the update flag, so a stored object with the same primary key
                    // makes this fail; the single delete above clears the way for a replacement.
                    tempRealm.Add(dataObject);
                });
                // Read by reflection because TY need not declare ObjectId; a missing property or a
                // non-string value gives an empty ObjectId in the response.
                var objectId = dataObject?.GetType().GetProperty("ObjectId")?.GetValue(dataObject) as string;
                WriteFinished?.Invoke(new SamResponse
                {
                    Success = true,
                    ObjectId = objectId ?? string.Empty,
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
