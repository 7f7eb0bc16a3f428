using System;

using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.IncidentManagement
{
    /// <summary>
    /// A body part that an injury can be assigned to. The regular parts and the "other" parts both
    /// arrive inside RIncidentManagementConfiguration; parts the user adds get a GUID as id.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementBodyPart : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Text key such as "head" or "thumb_lt"; IncidentManagementManager compares it with its
        /// *Id constants.
        /// </summary>
        [JsonProperty("id")]
        public string id { get; set; }

        [JsonProperty("labelDefault")]
        public string labelDefault { get; set; }

        /// <summary>
        /// Stored locally only. Set for the parts listed in the configuration's bodyPartOther and
        /// for parts the user adds, so GetBodyParts and GetOtherBodyParts can tell them apart.
        /// </summary>
        public bool IsOtherBodyPart { get; set; }

        public override string ToString() => labelDefault;
    }
}
