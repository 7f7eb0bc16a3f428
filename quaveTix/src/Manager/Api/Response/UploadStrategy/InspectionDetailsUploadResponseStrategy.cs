/*
 * Parses an inspection details upload response and reports through WriteFinished whether an object
 * came back, storing nothing.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using quaveTix.Core;
using quaveTix.UI.Helper;

namespace quaveTix.Manager.Api.Response.UploadStrategy
{
    public class InspectionDetailsUploadResponseStrategy : ResponseStrategy
    {
        private RInspectionDetails dataObject;

        public override string Data
        {
            set
            {
                // Parse errors clear CanProceed, are logged with path, error and target object,
                // and are rethrown.
                dataObject = JsonConvert.DeserializeObject<RInspectionDetails>(value,
                   new JsonSerializerSettings { Error = (sender, args) => { CanProceed = false; args.ErrorContext.Handled = false; Logger.WriteLine(args.ErrorContext.Path + $" {args.ErrorContext.Error}" + $" {args.ErrorContext.OriginalObject}"); } });
            }
        }

        public override Task HandleUploadResponseData<TX>()
        {
            // A JSON body of null deserializes to null and is reported as a failure.
            if (dataObject != null)
            {
                WriteFinished?.Invoke(new SamResponse { Success = true, Message = string.Empty });
            }
            else
            {
                WriteFinished?.Invoke(new SamResponse { Success = false, Message = "no data object in response" });
            }

            // Task.FromResult(0) serves as an already completed task.
            return Task.FromResult(0);
        }
    }
}
