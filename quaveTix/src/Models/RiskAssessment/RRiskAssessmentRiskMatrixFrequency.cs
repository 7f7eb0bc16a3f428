/*
 * Stores a numbered entry with display text and a floating-point factor as a Realm object,
 * serialized to JSON only through the properties marked with JsonProperty.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace quaveTix.Models.RiskAssessment
{
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentRiskMatrixFrequency : RealmObject
    {

        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; }

        [JsonProperty]
        public int no { get; set; }

        [JsonProperty]
        public string text { get; set; }

        [JsonProperty]
        public double factor { get; set; }



        public RRiskAssessmentRiskMatrixFrequency()
        {
            // Generates a GUID primary key so new rows never share a key.
            objectId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Returns the text alone, which is null when unset, so string displays show the label
        /// rather than the type name.
        /// </summary>
        public override string ToString()
        {
            return text;
        }


    }
}
