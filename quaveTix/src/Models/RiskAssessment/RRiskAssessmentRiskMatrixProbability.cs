using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.RiskAssessment
{
    /// <summary>
    /// One step of the probability axis of a risk matrix.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentRiskMatrixProbability : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Step number; a node stores it as probabilityId.
        /// </summary>
        [JsonProperty("no")]
        public int no { get; set; }

        /// <summary>
        /// Numeric part of the rating text: the two-factor rating is the impact prefix followed by
        /// this number, e.g. "B" and 3 give "B3".
        /// </summary>
        [JsonProperty("prefix")]
        public int prefix { get; set; }

        [JsonProperty("text")]
        public string text { get; set; }

        [JsonProperty("factor")]
        public double factor { get; set; }

        public override string ToString()
        {
            return text;
        }
    }
}
