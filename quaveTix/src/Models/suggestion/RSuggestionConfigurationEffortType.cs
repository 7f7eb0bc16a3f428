using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.suggestion
{
    /// <summary>
    /// A kind of implementation effort; its id is stored in RSuggestion.usEstCostOfImpl. Shown in
    /// the selection list by its text.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RSuggestionConfigurationEffortType : RealmObject
    {
        [PrimaryKey]
        [JsonProperty] public string objectId { get; set; }

        [JsonProperty] public string id { get; set; }

        [JsonProperty] public string text { get; set; }

        [Preserve]
        public RSuggestionConfigurationEffortType()
        {
            this.objectId = Guid.NewGuid().ToString();
        }

        public override string ToString() => text ?? string.Empty;
    }
}
