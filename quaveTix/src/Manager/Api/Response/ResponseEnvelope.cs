using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace quaveTix.Manager.Api.Response
{
    /// <summary>
    /// What every reply of the server holds: {"success": true, "msg": "", "data": ..}, and the
    /// settings the download and the upload reply both hand to their strategy.
    /// </summary>
    public abstract class ResponseEnvelope
    {
        protected bool removeEntriesBeforeWrite = true;
        protected string singleObjectIdToDelete;
        private ResponseStrategy strategy;

        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("msg")]
        public string Message { get; set; }

        [JsonProperty("data")]
        [JsonConverter(typeof(ResponseDataConverter))]
        public JToken Data { get; set; }

        /// <summary>
        /// The strategy made by create, built on first use with the settings made before.
        /// </summary>
        protected ResponseStrategy BuildStrategy(Func<ResponseStrategy> create)
        {
            if (strategy == null)
            {
                var created = create();
                created.RemoveAllEntriesBeforeWrite = removeEntriesBeforeWrite;
                created.SingleObjectIdToDelete = singleObjectIdToDelete;
                strategy = created.SetResponse(Success, Message, Data);
            }

            return strategy;
        }
    }

    /// <summary>
    /// Reads "data" as it stands: with the default settings Json.NET would turn date-like strings
    /// into dates, and the strategies would get them back in another format.
    /// </summary>
    internal class ResponseDataConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(JToken);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var dateParseHandling = reader.DateParseHandling;
            reader.DateParseHandling = DateParseHandling.None;
            try
            {
                return JToken.ReadFrom(reader);
            }
            finally
            {
                reader.DateParseHandling = dateParseHandling;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
