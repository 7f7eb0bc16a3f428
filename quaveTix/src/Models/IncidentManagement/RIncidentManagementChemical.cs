using System;

using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.IncidentManagement
{
    /// <summary>
    /// A hazardous material (RiskAssessment_HazardMaterialController getAll). The quick entry
    /// sends the chosen ones in hazardMaterialList.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementChemical : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        public override string ToString() => Text;
    }
}
