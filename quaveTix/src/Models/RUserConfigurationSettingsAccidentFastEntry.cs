using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models
{
    /// <summary>
    /// Whether the affected person of a quick entry may only come from the account's own
    /// organisation hierarchy.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RUserConfigurationSettingsAccidentFastEntry : RealmObject
    {
        [PrimaryKey, JsonProperty]
        public string objectId { get; set; }

        [JsonProperty]
        public bool userTreeOwnHierarchySearch { get; set; }

        [JsonProperty]
        public bool userTreeOwnHierarchy { get; set; }

        public RUserConfigurationSettingsAccidentFastEntry()
        {
            objectId = Guid.NewGuid().ToString();
        }
    }
}
