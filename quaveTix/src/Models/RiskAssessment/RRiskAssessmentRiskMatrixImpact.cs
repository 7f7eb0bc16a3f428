/*
 * Stores a numbered entry with a prefix, display text and a floating-point factor as a Realm
 * object, keyed by a GUID string set on construction and serialized through its JsonProperty
 * members.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace quaveTix.Models.RiskAssessment
{
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentRiskMatrixImpact : RealmObject
    {

        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; }

        [JsonProperty]
        public int no { get; set; }

        [JsonProperty]
        public string prefix { get; set; }

        [JsonProperty]
        public string text { get; set; }

        [JsonProperty]
        public double factor { get; set; }



        public RRiskAssessmentRiskMatrixImpact()
        {
            objectId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Only the text appears in the string form; prefix, number and factor are left out.
        /// </summary>
        public override string ToString()
        {
            return text;
        }


    }
}
