using System;

using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.IncidentManagement
{
    /// <summary>
    /// An incident type. Only types flagged fastEntryPhantom are offered in the quick entry.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementIncidentType : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Server id; the quick entry sends it as typeId.
        /// </summary>
        [JsonProperty("id")]
        public int id { get; set; }

        [JsonProperty("label")]
        public string label { get; set; }

        [JsonProperty("fastEntryPhantom")]
        public bool fastEntryPhantom { get; set; }

        /// <summary>
        /// The type list shows this text, and a blank text counts as no type chosen.
        /// </summary>
        public override string ToString() => label;
    }
}
