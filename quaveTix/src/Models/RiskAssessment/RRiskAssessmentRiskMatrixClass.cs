using System;
using Newtonsoft.Json;
using Realms;
using Xamarin.Forms;

namespace quaveTix.Models.RiskAssessment
{
    /// <summary>
    /// A risk class of a matrix: its colour and text describe a rating. In the three-factor
    /// matrix a score belongs to the last class whose riskNumber it reaches.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentRiskMatrixClass : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Matched against RRiskAssessmentRiskMatrixConfiguration.classId.
        /// </summary>
        [JsonProperty("id")]
        public int id { get; set; }

        [JsonProperty("text")]
        public string text { get; set; }

        /// <summary>
        /// Lowest score of this class.
        /// </summary>
        [JsonProperty("riskNumber")]
        public double riskNumber { get; set; }

        /// <summary>
        /// Hex colour with or without '#', e.g. "FF7F00".
        /// </summary>
        [JsonProperty("color")]
        public string color { get; set; }

        /// <summary>
        /// White when no colour is set.
        /// </summary>
        [Ignored]
        public Color Color => string.IsNullOrWhiteSpace(color) ? Color.White : Color.FromHex(color);

        public override string ToString()
        {
            return text;
        }
    }
}
