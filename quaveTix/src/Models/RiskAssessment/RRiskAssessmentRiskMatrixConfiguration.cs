/*
 * Stores three integer ids (impact, probability, class) as a Realm object under a string primary
 * key, and serializes only the properties marked with JsonProperty.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace quaveTix.Models.RiskAssessment
{
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentRiskMatrixConfiguration : RealmObject
    {

        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; }

        [JsonProperty]
        public int impactId { get; set; }

        [JsonProperty]
        public int probabilityId { get; set; }

        [JsonProperty]
        public int classId { get; set; }



        public RRiskAssessmentRiskMatrixConfiguration()
        {
            // Each new instance gets a fresh GUID key; JSON deserialization sets properties after
            // construction, so a supplied objectId replaces it.
            objectId = Guid.NewGuid().ToString();
        }

    }
}
