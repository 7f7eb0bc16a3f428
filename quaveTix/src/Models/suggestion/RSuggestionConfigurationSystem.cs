using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.suggestion
{
    /// <summary>
    /// The "system" part of the suggestion configuration.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RSuggestionConfigurationSystem : RealmObject
    {
        [PrimaryKey]
        [JsonProperty] public string objectId { get; set; }

        /// <summary>
        /// Whether suggestions may be entered for an organisation.
        /// </summary>
        [JsonProperty] public bool accessViaOrg { get; set; }

        /// <summary>
        /// Null when the reply has no "show" part; the cost fields are then hidden.
        /// </summary>
        [JsonProperty] public RSuggestionConfigurationShow show { get; set; }

        [JsonProperty] public RSuggestionConfigurationAssessment assessment { get; set; }

        [Preserve]
        public RSuggestionConfigurationSystem()
        {
            this.objectId = Guid.NewGuid().ToString();
        }
    }
}
