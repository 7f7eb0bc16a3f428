/*
 * Splits the incident settings into the quick entry's affected-person rule and the pickers for
 * other persons.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models
{
    /// <summary>
    /// Person-selection settings of the incident quick entry.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RUserConfigurationSettingsAccident : RealmObject
    {
        [PrimaryKey, JsonProperty]
        public string objectId { get; set; }

        [JsonProperty]
        public RUserConfigurationSettingsAccidentFastEntry fastEntry { get; set; }

        [JsonProperty]
        public RUserConfigurationSettingsAccidentShow show { get; set; }

        public RUserConfigurationSettingsAccident()
        {
            // A new GUID per instance keeps parsed copies from sharing a primary key.
            objectId = Guid.NewGuid().ToString();
        }
    }
}
