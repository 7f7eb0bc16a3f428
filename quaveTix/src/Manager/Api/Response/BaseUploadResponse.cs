using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using quaveTix.Manager.Api.Response.UploadStrategy;

namespace quaveTix.Manager.Api.Response
{
    /// <summary>
    /// The reply to an upload: {"success": true, "msg": "", "data": ..}. T is the marker type the
    /// caller names; a marker with a strategy of its own gets that one, every other marker the
    /// base strategy, which only passes on success and message. A quick entry reply carries the
    /// new server id as "data": {"id": 123} (or the bare number).
    /// </summary>
    public class BaseUploadResponse<T> : ResponseEnvelope
    {
        private static readonly Dictionary<Type, Func<JToken, ResponseStrategy>> Strategies = new Dictionary<Type, Func<JToken, ResponseStrategy>>
        {
            { typeof(MeasureUploadResponse), data => new MeasureUploadResponseStrategy() },
            { typeof(SurveyCreateResponse), data => new SurveyCreateResponseStrategy() },
            { typeof(SuggestionUploadResponse), data => new SuggestionUploadResponseStrategy() },
            { typeof(CommentUploadResponse), data => new CommentUploadResponseStrategy() },
            { typeof(InspectionDetailsUploadResponse), data => new InspectionDetailsUploadResponseStrategy() },
            { typeof(QuickEntryUploadResponse), data => new QuickEntryUploadResponseStrategy(ReadId(data)) },
        };

        private string callingObjectObjectId;

        /// <summary>
        /// Built on first read, with the settings made before.
        /// </summary>
        [JsonIgnore]
        public ResponseStrategy ResponseStrategy => BuildStrategy(() =>
        {
            var strategy = Strategies.TryGetValue(typeof(T), out var create)
                ? create(Data)
                : new ResponseStrategy();
            strategy.CallingObjectObjectId = callingObjectObjectId;
            return strategy;
        });

        public BaseUploadResponse<T> SetShouldRemoveEntriesBeforeWrite(bool remove)
        {
            removeEntriesBeforeWrite = remove;
            return this;
        }

        public BaseUploadResponse<T> SetShouldRemoveSingleObjectBeforeWrite(string objectId)
        {
            singleObjectIdToDelete = objectId;
            return this;
        }

        public BaseUploadResponse<T> SetObjectIdFromCallingObject(string objectId)
        {
            callingObjectObjectId = objectId;
            return this;
        }

        /// <summary>
        /// 0 when the reply holds no readable id.
        /// </summary>
        private static long ReadId(JToken data)
        {
            var id = data is JObject obj ? obj["id"] : data;
            return id is JValue value && long.TryParse(value.ToString(), out var result) ? result : 0;
        }
    }
}
