/*
 * Realm record of three JSON-mapped string lists, keyed by a generated GUID.
 */
using Newtonsoft.Json;
using Realms;
using System;
using System.Collections.Generic;

namespace quaveTix.Models.Measures {
    public class RMeasureReadOnlyFields : RealmObject {
        [PrimaryKey]
        [Preserve]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();
        /// <summary>
        /// Get-only because Realm owns the list; deserialization adds items into it rather than
        /// assigning a new list.
        /// </summary>
        [JsonProperty("legaldb")]
        public IList<string> LegalDB { get; }
        [JsonProperty("regulation")]
        public IList<string> Regulation { get; }
        [JsonProperty("customerLegal")]
        public IList<string> CustomerLegal { get; }
    }
}
