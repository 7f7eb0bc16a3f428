using System;

using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.IncidentManagement
{
    /// <summary>
    /// Details of the affected person, linked from the quick entry as personDetails.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementPersonDetails : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("birthday")]
        public string birthday { get; set; }

        [JsonProperty("employedAsDate")]
        public string employedAsDate { get; set; }
    }
}
