using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.survey
{
    /// <summary>
    /// A measure linked to a survey answer (RSurveyUserResponse.measureRelations), sent with the
    /// response. surId 0 and ptaEnd null mark a link not yet stored on the server.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Realms.Preserve(AllMembers = true)]
    public class RSurveyMeasureRelation : Realms.RealmObject
    {
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty]
        public int id { get; set; }

        /// <summary>
        /// The measure's server id.
        /// </summary>
        [JsonProperty]
        public int gmId { get; set; }

        [JsonProperty]
        public string gmTitle { get; set; }

        [JsonProperty]
        public string gmStatus { get; set; }

        [JsonProperty]
        public int surId { get; set; }

        [JsonProperty]
        public string surTable { get; set; }

        [JsonProperty]
        public string ptaCreated { get; set; }

        [JsonProperty]
        public string ptaEffective { get; set; }

        [JsonProperty]
        public string ptaEnd { get; set; }

        /// <summary>
        /// The local measure (RMeasureDetail.ObjectId); stays on the device.
        /// </summary>
        public string MeasureObjectId { get; set; }
    }
}
