using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Realms;
using quaveTix.UI.Helper;

namespace quaveTix.Manager.Api.Response
{
    /// <summary>
    /// Base of every reply strategy. The envelope (BaseResponse for downloads, BaseUploadResponse
    /// for uploads) hands over the reply's success flag, message and "data"; Proceed and
    /// ProceedWithResponseHandling then report the outcome once through WriteFinished.
    /// A reply with "success": false is reported as a failure carrying its "msg" and nothing is
    /// stored. This base class stores nothing either: it serves the uploads whose reply carries no
    /// data worth keeping (Ping, DefaultUploadResponse and the other marker types).
    /// </summary>
    public class ResponseStrategy
    {
        private bool responseSuccess;
        private string responseMessage;
        private string responseData;

        /// <summary>
        /// The JSON of the reply's "data"; a strategy parses it into the records it stores. Set only
        /// when the reply carries data.
        /// </summary>
        public virtual string Data
        {
            set { }
        }

        /// <summary>
        /// Cleared by a strategy when Data could not be parsed.
        /// </summary>
        protected bool CanProceed { get; set; } = true;

        /// <summary>
        /// Receives the outcome; set by Proceed / ProceedWithResponseHandling.
        /// </summary>
        protected Action<SamResponse> WriteFinished { get; set; }

        protected internal bool RemoveAllEntriesBeforeWrite { get; set; } = true;

        protected internal string SingleObjectIdToDelete { get; set; }

        protected internal bool ShouldSaveSamIds { get; set; }

        protected internal bool ShouldOverrideEntries { get; set; }

        /// <summary>
        /// ObjectId of the local record the upload was made for.
        /// </summary>
        protected internal string CallingObjectObjectId { get; set; }

        /// <summary>
        /// Called by the envelope before the strategy is handed out.
        /// </summary>
        internal ResponseStrategy SetResponse(bool success, string message, JToken data)
        {
            responseSuccess = success;
            responseMessage = message;
            responseData = data == null || data.Type == JTokenType.Null ? null : data.ToString(Formatting.None);
            return this;
        }

        /// <summary>
        /// Stores downloaded data as records of type T.
        /// </summary>
        public virtual Task SaveRealmData<T>() where T : RealmObject
        {
            WriteFinished?.Invoke(new SamResponse { Success = true, Message = responseMessage ?? string.Empty });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Handles the data of an upload reply; T is the reply marker type.
        /// </summary>
        public virtual Task HandleUploadResponseData<T>()
        {
            WriteFinished?.Invoke(new SamResponse { Success = true, Message = responseMessage ?? string.Empty });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Entry point of a download. The outer task hands back the running save, which the caller
        /// awaits before it reads the callback's result.
        /// </summary>
        public Task<Task> Proceed<T>(Action<SamResponse> callback) where T : RealmObject
        {
            return Start(callback, SaveRealmData<T>);
        }

        /// <summary>
        /// Entry point of an upload reply; works like Proceed.
        /// </summary>
        public Task<Task> ProceedWithResponseHandling<T>(Action<SamResponse> callback)
        {
            return Start(callback, HandleUploadResponseData<T>);
        }

        private Task<Task> Start(Action<SamResponse> callback, Func<Task> handle)
        {
            WriteFinished = callback;
            try
            {
                if (!responseSuccess)
                {
                    Logger.WriteLine($"Response not successful: {responseMessage}");
                    WriteFinished?.Invoke(new SamResponse { Success = false, Message = responseMessage ?? string.Empty });
                    return Task.FromResult(Task.CompletedTask);
                }

                if (responseData != null)
                {
                    Data = responseData;
                }

                if (!CanProceed)
                {
                    WriteFinished?.Invoke(new SamResponse { Success = false, Message = "Response data could not be read" });
                    return Task.FromResult(Task.CompletedTask);
                }

                return Task.FromResult(handle());
            }
            catch (Exception e)
            {
                // A parse error thrown by a Data setter reaches the caller through the task, as
                // does anything the handler throws before its first await.
                Logger.WriteLine($"Response handling {e.Message}");
                return Task.FromException<Task>(e);
            }
        }
    }
}
