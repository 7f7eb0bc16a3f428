/*
 * Holds a record with two flags and a preset number that is stored in Realm and exchanged as JSON;
 * because serialization is opt-in, only members marked JsonProperty appear in the JSON.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.RiskAssessment
{
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentConfigurationSystemReport : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        [Preserve]
        public string objectId { get; set; }

        [JsonProperty]
        [Preserve]
        public bool presets { get; set; }

        [JsonProperty]
        [Preserve]
        public bool reachActive { get; set; }

        [JsonProperty]
        [Preserve]
        public int userPreset { get; set; }

        [Preserve]
        public RRiskAssessmentConfigurationSystemReport()
        {
            // A fresh GUID keys each new object; Json.NET calls this constructor before it sets
            // properties, so an objectId in the JSON replaces the GUID.
            this.objectId = Guid.NewGuid().ToString();
        }
    }
}
