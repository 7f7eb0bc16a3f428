using System;

using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.IncidentManagement
{
    /// <summary>
    /// A kind of injury (cut, burn, ...) offered per body part. The regular and the "other" types
    /// both arrive inside RIncidentManagementConfiguration.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementInjuryType : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("id")]
        public string id { get; set; }

        [JsonProperty("labelDefault")]
        public string labelDefault { get; set; }

        /// <summary>
        /// Stored locally only; set for the types listed in the configuration's injuryTypeOther.
        /// </summary>
        public bool IsOtherInjury { get; set; }

        /// <summary>
        /// The injury lists and the injury summary show this text.
        /// </summary>
        public override string ToString() => labelDefault;
    }
}
