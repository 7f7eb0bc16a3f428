using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.RiskAssessment
{
    /// <summary>
    /// Says which matrix a RRiskAssessmentRiskMatrix is: area "hazard" or "material", type "nohl"
    /// or "3f".
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentRiskMatrixModel : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("area")]
        public string area { get; set; }

        [JsonProperty("type")]
        public string type { get; set; }
    }
}
