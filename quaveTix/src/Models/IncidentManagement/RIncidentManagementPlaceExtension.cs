using System;

using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.IncidentManagement
{
    /// <summary>
    /// An extended location that refines the place of an incident. Clearing the choice stores an
    /// empty instance, whose id stays 0.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementPlaceExtension : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Server id; the quick entry sends it as placeExtension.
        /// </summary>
        [JsonProperty("id")]
        public int id { get; set; }

        [JsonProperty("labelDefault")]
        public string labelDefault { get; set; }

        public override string ToString() => labelDefault;
    }
}
