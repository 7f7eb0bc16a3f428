using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.suggestion
{
    /// <summary>
    /// The assessment part of the suggestion configuration. The app reads nothing from it; it is
    /// kept with the configuration and cleared with it.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RSuggestionConfigurationAssessment : RealmObject
    {
        [PrimaryKey]
        [JsonProperty] public string objectId { get; set; }

        [Preserve]
        public RSuggestionConfigurationAssessment()
        {
            this.objectId = Guid.NewGuid().ToString();
        }
    }
}
