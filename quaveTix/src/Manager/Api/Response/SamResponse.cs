using System.Collections.Generic;
using Newtonsoft.Json;

namespace quaveTix.Manager.Api.Response
{
    /// <summary>
    /// The outcome of one request as the managers see it. Success and Message are read straight
    /// from a reply body ({"success": true|false, "msg": "..."}); a failed login carries its code
    /// (noAccess, locked, license, ...) in Message. ObjectId, SamIds and FilePath are filled
    /// locally by the strategies and the file request, never by the server.
    /// </summary>
    public class SamResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("msg")]
        public string Message { get; set; }

        /// <summary>
        /// Primary key of the record a strategy has just stored.
        /// </summary>
        [JsonIgnore]
        public string ObjectId { get; set; }

        /// <summary>
        /// Server ids of the downloaded items, when the request asked for them (SetShouldSaveSamIds).
        /// </summary>
        [JsonIgnore]
        public IEnumerable<string> SamIds { get; set; }

        /// <summary>
        /// Where a downloaded file was saved.
        /// </summary>
        [JsonIgnore]
        public string FilePath { get; set; }
    }
}
