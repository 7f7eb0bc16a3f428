using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.survey
{
    /// <summary>
    /// A packet (page) of a survey, the "packet" of an RSurveyPacketTree node. Its name is the
    /// page headline and breadcrumb.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Realms.Preserve(AllMembers = true)]
    public class RSurveyPacket : Realms.RealmObject
    {
        [PrimaryKey, JsonProperty]
        public string ObjectId { get; set; }

        [JsonProperty]
        public int id { get; set; }

        /// <summary>
        /// The packet tree node (RSurveyPacketTree.id) the packet belongs to.
        /// </summary>
        [JsonProperty]
        public int sptId { get; set; }

        [JsonProperty]
        public string name { get; set; }

        [Realms.Preserve]
        public RSurveyPacket()
        {
            this.ObjectId = Guid.NewGuid().ToString();
        }
    }
}
