using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.RiskAssessment
{
    /// <summary>
    /// One risk matrix (RiskAssessment_Configuration getRiskMatrix). RiskAssessmentManager picks
    /// the matrix whose model matches area and type and reads its axes, classes and cells.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentRiskMatrix : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("model")]
        public RRiskAssessmentRiskMatrixModel model { get; set; }

        [JsonProperty("probability")]
        public IList<RRiskAssessmentRiskMatrixProbability> probability { get; }

        [JsonProperty("impact")]
        public IList<RRiskAssessmentRiskMatrixImpact> impact { get; }

        [JsonProperty("frequency")]
        public IList<RRiskAssessmentRiskMatrixFrequency> frequency { get; }

        /// <summary>
        /// The @ is needed because class is a C# keyword. The JSON key stays "class".
        /// </summary>
        [JsonProperty("class")]
        public IList<RRiskAssessmentRiskMatrixClass> @class { get; }

        /// <summary>
        /// The cells: each maps a probability no and an impact no to a class id.
        /// </summary>
        [JsonProperty("matrix")]
        public IList<RRiskAssessmentRiskMatrixConfiguration> matrix { get; }
    }
}
