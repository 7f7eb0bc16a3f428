/*
 * Models a hazard for Realm and JSON with parentId, hasChild and a list of annotations; its
 * primary key is an integer id that comes from the data, because the constructor generates none.
 */
using System.Collections.Generic;
using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.RiskAssessment
{
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentHazard : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        [Preserve]
        public int id { get; set; }

        [JsonProperty]
        [Preserve]
        public string text { get; set; }

        [JsonProperty]
        [Preserve]
        public int parentId { get; set; }

        [JsonProperty]
        [Preserve]
        public int reviewCount { get; set; }

        [JsonProperty]
        [Preserve]
        public bool hasChild { get; set; }

        [JsonProperty]
        [Preserve]
        public IList<RRiskAssessmentHazardAnnotation> annotations { get; }

        /// <summary>
        /// Computed from id and not stored by Realm; the JSON gets id as text, so id 42 gives "42".
        /// </summary>
        [JsonProperty]
        public string ObjectId { get { return id.ToString(); } }

        [Preserve]
        public RRiskAssessmentHazard()
        {
        }

        public override string ToString()
        {
            return this.text;
        }
    }
}
