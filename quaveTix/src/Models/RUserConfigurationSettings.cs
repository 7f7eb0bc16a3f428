/*
 * Parsed with opt-in JSON, so only the marked members are read; a module section absent from the
 * reply stays null.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models
{
    /// <summary>
    /// The "configuration" part of RUserConfiguration, one section per module.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RUserConfigurationSettings : RealmObject
    {
        [PrimaryKey, JsonProperty]
        public string objectId { get; set; }

        [JsonProperty]
        public RUserConfigurationSettingsAccident accident { get; set; }

        [JsonProperty]
        public RUserConfigurationSettingsSuggestion suggestion { get; set; }

        [JsonProperty]
        public RUserConfigurationSettingsMeasure measure { get; set; }

        public RUserConfigurationSettings()
        {
            // Each instance gets a new GUID key, so two parsed replies never share a primary key.
            objectId = Guid.NewGuid().ToString();
        }
    }
}
