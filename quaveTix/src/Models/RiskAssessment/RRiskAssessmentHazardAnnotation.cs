/*
 * Persists one annotation as a Realm object with opt-in JSON fields; its GUID primary key ObjectId
 * is separate from the integer id in the data, so two annotations can share an id.
 */
using System;
using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.RiskAssessment
{
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentHazardAnnotation : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        [Preserve]
        public string ObjectId { get; set; }

        [JsonProperty]
        [Preserve]
        public int id { get; set; }

        [JsonProperty]
        [Preserve]
        public string text { get; set; }

        [JsonProperty]
        [Preserve]
        public string type { get; set; }

        [JsonProperty]
        [Preserve]
        public int typeId { get; set; }

        [Preserve]
        public RRiskAssessmentHazardAnnotation()
        {
            // Deserialization replaces this GUID when the JSON contains ObjectId.
            this.ObjectId = Guid.NewGuid().ToString();
        }

        public override string ToString()
        {
            return this.text;
        }
    }
}
