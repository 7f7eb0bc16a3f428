/*
 * Checks a comment upload response for parsed comments and reports the result through
 * WriteFinished, without writing anything to Realm.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Realms;
using quaveTix.Core;
using quaveTix.Models;
using quaveTix.UI.Helper;

namespace quaveTix.Manager.Api.Response.UploadStrategy
{
    public class CommentUploadResponseStrategy : ResponseStrategy
    {
        private System.Collections.Generic.IList<RComment> dataObject;

        public override string Data
        {
            set
            {
                dataObject = JsonConvert.DeserializeObject<System.Collections.Generic.IList<RComment>>(value,
                    new JsonSerializerSettings
                    {
                        Error = (sender, args) =>
                        {
                            // Each parse error is logged with its JSON path, the error and the
                            // object being filled, then rethrown because Handled stays false.
                            CanProceed = false;
                            args.ErrorContext.Handled = false;
                            Logger.WriteLine(args.ErrorContext.Path + $" {args.ErrorContext.Error}" +
                                $" {args.ErrorContext.OriginalObject}");
                        }
                    });
            }
        }

        public override Task HandleUploadResponseData<TR>()
        {
            // Success needs at least one comment: a null result or an empty array such as "[]"
            // reports "no response data".
            if (dataObject != null && dataObject.Any())
            {
                WriteFinished?.Invoke(new SamResponse { Success = true, Message = string.Empty });
            }
            else
            {
                WriteFinished?.Invoke(new SamResponse { Success = false, Message = "no response data" });
            }

            // The task is already complete, since nothing is awaited.
            return Task.CompletedTask;
        }
    }
}
