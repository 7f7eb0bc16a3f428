using System;

using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.IncidentManagement
{
    /// <summary>
    /// A classification of an incident, picked in the quick entry. Clearing the choice stores an
    /// empty instance, whose id stays 0.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementIncidentTypeClass : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Server id; the quick entry sends it as classCategory.
        /// </summary>
        [JsonProperty("id")]
        public int id { get; set; }

        [JsonProperty("labelDefault")]
        public string labelDefault { get; set; }

        public override string ToString() => labelDefault;
    }
}
