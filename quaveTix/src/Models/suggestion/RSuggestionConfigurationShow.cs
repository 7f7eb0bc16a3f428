/*
 * Holds two server flags, read from JSON into Realm, that turn the cost-saving and estimated-cost
 * inputs on or off for suggestions.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.suggestion
{
    /// <summary>
    /// Which cost fields the suggestion form shows.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RSuggestionConfigurationShow : RealmObject
    {
        [PrimaryKey]
        [JsonProperty] public string objectId { get; set; }

        [JsonProperty] public bool costSaving { get; set; }

        [JsonProperty] public bool estimatedCosts { get; set; }

        [Preserve]
        public RSuggestionConfigurationShow()
        {
            // Each new instance gets its own GUID, so objects made on the device never share a
            // primary key.
            this.objectId = Guid.NewGuid().ToString();
        }
    }
}
