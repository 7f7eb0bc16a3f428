using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.survey
{
    /// <summary>
    /// A relation between two areas: from an ad hoc survey to the places ("plcPlace") or
    /// organisations ("usrOrganisation") it may run for, from a place to a packet tree node
    /// (RSurveyAdhocRoot.placePacketRelation), or from a pre-answer to the picked place or
    /// organisation (RSurveyUserResponse.relation, type "oneToOne").
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Realms.Preserve(AllMembers = true)]
    public class RSurveyAdhocRelation : Realms.RealmObject
    {
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// The server id; 0 for a relation made on the device.
        /// </summary>
        [JsonProperty]
        public int id { get; set; }

        /// <summary>
        /// "oneToOne" or "oneToMany".
        /// </summary>
        [JsonProperty]
        public string type { get; set; }

        [JsonProperty]
        public string sourceArea { get; set; }

        [JsonProperty]
        public int sourceAreaId { get; set; }

        [JsonProperty]
        public string targetArea { get; set; }

        [JsonProperty]
        public int targetAreaId { get; set; }
    }
}
