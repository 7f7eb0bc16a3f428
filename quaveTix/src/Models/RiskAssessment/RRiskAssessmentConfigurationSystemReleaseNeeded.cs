using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.RiskAssessment
{
    /// <summary>
    /// Release settings of the risk assessment configuration. The code only clears this table,
    /// so it holds only its key.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentConfigurationSystemReleaseNeeded : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; } = Guid.NewGuid().ToString();
    }
}
