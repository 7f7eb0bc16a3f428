using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.RiskAssessment
{
    /// <summary>
    /// System settings of the risk assessment module. A missing key reads as false or null, which
    /// RiskAssessmentManager treats as no access, a two-factor matrix and no measures without a
    /// rating.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentConfigurationSystem : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("userGbuAccess")]
        public bool userGbuAccess { get; set; }

        /// <summary>
        /// "nohl" (two factors) or "3f" (three factors).
        /// </summary>
        [JsonProperty("preferredRatingType")]
        public string preferredRatingType { get; set; }

        [JsonProperty("createMeasuresWithoutRiskRating")]
        public bool createMeasuresWithoutRiskRating { get; set; }
    }
}
