using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.RiskAssessment
{
    /// <summary>
    /// A workplace of the user (User_WorkPlaces); RiskAssessmentWorkplaceManager.GetWorkplaceIds
    /// lists their pId.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentWorkplace : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Place id, the same number RPlace.pId holds as text.
        /// </summary>
        [JsonProperty("pId")]
        public int pId { get; set; }
    }
}
