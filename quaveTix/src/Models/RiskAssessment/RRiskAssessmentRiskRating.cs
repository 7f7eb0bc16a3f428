using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.RiskAssessment
{
    /// <summary>
    /// The risk rating of a node. It comes with the node from the server, and
    /// RiskAssessmentRiskFactorViewModel replaces it when the user rates the node.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentRiskRating : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Matrix type, "nohl" or "3f".
        /// </summary>
        [JsonProperty("type")]
        public string type { get; set; }

        /// <summary>
        /// Matrix area, "hazard" or "material" ("emkg" for a rating the app cannot edit).
        /// </summary>
        [JsonProperty("area")]
        public string area { get; set; }

        /// <summary>
        /// Short rating shown on the node, e.g. "B3" or "B12".
        /// </summary>
        [JsonProperty("ratingText")]
        public string ratingText { get; set; }

        [JsonProperty("ratingTextLong")]
        public string ratingTextLong { get; set; }

        [JsonProperty("ratingDesc")]
        public string ratingDesc { get; set; }

        [JsonProperty("riskFactor")]
        public double riskFactor { get; set; }

        /// <summary>
        /// Hex colour without '#', e.g. "FF7F00".
        /// </summary>
        [JsonProperty("color")]
        public string color { get; set; }
    }
}
