/*
 * Stores the ad hoc survey returned after a create request and reports its ObjectId through
 * WriteFinished.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using Realms;
using Realms.Exceptions;
using quaveTix.Core;
using quaveTix.Models.survey;

namespace quaveTix.Manager.Api.Response
{
    public class SurveyCreateResponseStrategy : ResponseStrategy
    {
        private RSurveyAdhocCreated rSurveyAdhocCreated;

        public override string Data
        {
            set
            {
                // A parse error clears CanProceed and is rethrown from the setter.
                rSurveyAdhocCreated = JsonConvert.DeserializeObject<RSurveyAdhocCreated>(value, new JsonSerializerSettings { Error = (sender, args) => { CanProceed = false; args.ErrorContext.Handled = false; } });
            }
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task after the write; a caught JSON
        /// or Realm error is reported as an unsuccessful SamResponse instead of thrown.
        /// </summary>
        public override Task HandleUploadResponseData<TX>()
        {
            try
            {
                var realm = DBManager.GetInstance();
                realm.Write(() =>
                {
                    realm.Add(rSurveyAdhocCreated);
                });
                // This is reached only after the write succeeded, so the ObjectId refers to a
                // stored row.
                WriteFinished?.Invoke(new SamResponse { Success = true, ObjectId = rSurveyAdhocCreated.ObjectId });
            }
            catch (JsonException ex)
            {
                WriteFinished?.Invoke(new SamResponse { Success = false, Message = ex.Message });
            }
            catch (RealmException ex)
            {
                WriteFinished?.Invoke(new SamResponse { Success = false, Message = ex.Message });
            }
            return Task.CompletedTask;
        }
    }
}
