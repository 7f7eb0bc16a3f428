/*
 * Realm-persisted model for one node of a survey packet hierarchy, also mapped to and from JSON.
 * Because serialization is opt-in, only members marked JsonProperty are read or written. Each node
 * links one packet, holds a list of further nodes of the same type and a list of question-packet
 * relations, so a whole hierarchy can be stored or deserialized as nested objects.
 */
using Newtonsoft.Json;
using Realms;
using System;
using System.Collections.Generic;

namespace quaveTix.Models.survey
{
    [JsonObject(MemberSerialization.OptIn)]
    [Realms.Preserve(AllMembers = true)]
    public class RSurveyPacketTree : Realms.RealmObject
    {
        [PrimaryKey, JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public string ObjectId { get; set; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public int id { get; set; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public int pid { get; set; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public int lft { get; set; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public int rgt { get; set; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public RSurveyPacket packet { get; set; }

        /// <summary>
        /// Get-only, as Realm requires for list properties: callers add to or remove from this
        /// collection rather than replacing it.
        /// </summary>
        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public IList<RSurveyPacketTree> packetTrees { get; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public IList<RSurveyQuestionPacketRelation> questionPacketRelations { get; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public string ptaCreated { get; set;  }
        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public string ptaEffective { get; set;  }
        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public int ptaUserid { get; set; }
        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public int ptaUseriddelete { get; set; }

        [Realms.Preserve]
        public RSurveyPacketTree()
        {
            // Each new instance gets a fresh GUID string as its primary key, so objects built in
            // code don't collide. A value read from JSON replaces it after construction.
            this.ObjectId = this.ObjectId = Guid.NewGuid().ToString();
        }
    }
}
