/*
 * Handles the server's reply to a suggestion upload. The JSON body becomes an RSuggestion that
 * replaces the local copy in the Realm database, and WriteFinished reports the outcome with the
 * stored object's ObjectId. Data must be set before HandleUploadResponseData runs. When
 * SingleObjectIdToDelete is set, that stored suggestion is removed in its own committed
 * transaction before the reply is added.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Realms.Exceptions;
using quaveTix.Core;
using quaveTix.Models.suggestion;
using quaveTix.UI.Helper;

namespace quaveTix.Manager.Api.Response.UploadStrategy
{
    public class SuggestionUploadResponseStrategy : ResponseStrategy
    {
        private RSuggestion dataObject;

        public override string Data
        {
            set => dataObject = JsonConvert.DeserializeObject<RSuggestion>(value, new JsonSerializerSettings
            {
                Error = (sender, args) =>
                {
                    CanProceed = false;
                    args.ErrorContext.Handled = false;
                    // The error is logged with its path and original object, then rethrown out of
                    // the setter because Handled stays false.
                    Logger.WriteLine(args.ErrorContext.Path + $" {args.ErrorContext.Error}" + $" {args.ErrorContext.OriginalObject}");
                }
            });
        }

        public override async Task HandleUploadResponseData<TR>()
        {
            try
            {
                var realm = DBManager.GetInstance();
                if (!string.IsNullOrWhiteSpace(SingleObjectIdToDelete))
                {
                    using var transaction = realm.BeginWrite();
                    // A missing suggestion throws a plain Exception that neither catch block
                    // handles; the transaction is rolled back on disposal, so nothing is removed
                    // or added.
                    var deleteSingleDataObject = realm.Find<RSuggestion>(SingleObjectIdToDelete);
                    if (deleteSingleDataObject == null)
                    {
                        throw new Exception("Could not delete realm object before write");
                    }
                    realm.Remove(deleteSingleDataObject);
                    transaction.Commit();
                }
                await realm.WriteAsync(tempRealm =>
                {
                    // Added without the update flag, so replacing an existing suggestion depends
                    // on the delete above having removed it first.
                    tempRealm.Add(dataObject);
                });
                
                // Falls back to an empty string when the property is missing or is not a string.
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
