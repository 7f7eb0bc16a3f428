/*
 * Writes a server-assigned numeric id onto the local quick entry whose ObjectId is in
 * CallingObjectObjectId, then reports the outcome through WriteFinished.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Realms;
using quaveTix.Core;
using quaveTix.Models.IncidentManagement;

namespace quaveTix.Manager.Api.Response.UploadStrategy
{
    public class QuickEntryUploadResponseStrategy : ResponseStrategy
    {
        private readonly long idValue;

        public QuickEntryUploadResponseStrategy(long data)
        {
            idValue = data;
        }

        public override Task HandleUploadResponseData<TX>()
        {
            // Without a calling object, nothing is looked up and failure is reported at once.
            if (String.IsNullOrWhiteSpace(CallingObjectObjectId))
            {
                WriteFinished?.Invoke(new SamResponse { Success = false, Message = "Could not find object to set id" });
                return Task.FromResult(0);
            }

            Realm realm = DBManager.GetInstance();
            var quickEntry = realm.Find<RIncidentManagementQuickEntry>(CallingObjectObjectId);
            bool success = false;
            string errorMsg = string.Empty;

            if (quickEntry != null)
            {
                realm.Write(() =>
                {
                    try
                    {
                        // The long is narrowed to int first: 3000000000 exceeds 2147483647, so it
                        // throws OverflowException, leaves Id unchanged, and its message is
                        // reported.
                        int value = Convert.ToInt32(idValue);
                        quickEntry.Id = value;
                        success = true;
                    }
                    catch (OverflowException ex)
                    {
                        success = false;
                        errorMsg = ex.Message;
                    }
                });
            }
            // A missing quick entry yields the same message as a missing ObjectId; otherwise
            // errorMsg is empty on success.
            WriteFinished?.Invoke(new SamResponse { Success = success, Message = quickEntry == null ? "Could not find object to set id" : errorMsg });
            return Task.FromResult(0);
        }
    }
}
