using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models
{
    /// <summary>
    /// Whether all employees, or only the allowed organisation tree, may be picked for the
    /// additional persons, witnesses and first aiders of an incident.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RUserConfigurationSettingsAccidentShow : RealmObject
    {
        [PrimaryKey, JsonProperty]
        public string objectId { get; set; }

        [JsonProperty]
        public bool infoAllEmployee { get; set; }

        [JsonProperty]
        public bool witnessAllEmployee { get; set; }

        [JsonProperty]
        public bool witnessTree { get; set; }

        [JsonProperty]
        public bool firstAiderAllEmployee { get; set; }

        [JsonProperty]
        public bool firstAiderTree { get; set; }

        public RUserConfigurationSettingsAccidentShow()
        {
            objectId = Guid.NewGuid().ToString();
        }
    }
}
