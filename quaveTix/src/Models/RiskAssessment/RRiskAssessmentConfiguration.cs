using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.RiskAssessment
{
    /// <summary>
    /// Reply of RiskAssessment_Configuration getAll; RiskAssessmentManager reads its system flags.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentConfiguration : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("system")]
        public RRiskAssessmentConfigurationSystem system { get; set; }
    }
}
