using System;

using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.IncidentManagement
{
    /// <summary>
    /// One entry of the quick entry's injury list: a body part and the injury type found there.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementInjury : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("bodyPartId")]
        public string bodyPartId { get; set; }

        [JsonProperty("bodyPart")]
        public string bodyPart { get; set; }

        [JsonProperty("injuryTypeId")]
        public string injuryTypeId { get; set; }

        [JsonProperty("injuryType")]
        public string injuryType { get; set; }
    }
}
