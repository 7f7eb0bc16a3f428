using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.suggestion
{
    /// <summary>
    /// A kind of saving a suggestion can bring; its id is stored in RSuggestion.usCostSavingType.
    /// Shown in the selection list by its text.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RSuggestionConfigurationSavingType : RealmObject
    {
        [PrimaryKey]
        [JsonProperty] public string objectId { get; set; }

        [JsonProperty] public string id { get; set; }

        [JsonProperty] public string text { get; set; }

        [Preserve]
        public RSuggestionConfigurationSavingType()
        {
            this.objectId = Guid.NewGuid().ToString();
        }

        public override string ToString() => text ?? string.Empty;
    }
}
