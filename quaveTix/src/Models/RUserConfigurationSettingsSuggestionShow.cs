using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models
{
    /// <summary>
    /// The "show" part of the suggestion settings: whether the organisation tree is offered.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RUserConfigurationSettingsSuggestionShow : RealmObject
    {
        [PrimaryKey, JsonProperty]
        public string objectId { get; set; }

        [JsonProperty]
        public bool orgTree { get; set; }

        public RUserConfigurationSettingsSuggestionShow()
        {
            objectId = Guid.NewGuid().ToString();
        }
    }
}
