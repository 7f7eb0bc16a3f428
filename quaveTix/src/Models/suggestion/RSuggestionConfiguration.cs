/*
 * Realm-stored configuration holding one system settings object plus lists of saving and effort
 * types. Its JSON form includes only members marked JsonProperty.
 */
using System;
using System.Collections.Generic;
using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.suggestion
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RSuggestionConfiguration : RealmObject
    {
        [PrimaryKey]
        [JsonProperty] public string objectId { get; set; }
        [JsonProperty] public RSuggestionConfigurationSystem system { get; set; }

        /// <summary>
        /// These lists are get-only, so callers fill the existing lists rather than assigning new
        /// ones.
        /// </summary>
        [JsonProperty] public IList<RSuggestionConfigurationSavingType> savingType { get; }
        [JsonProperty] public IList<RSuggestionConfigurationEffortType> effortType { get; }

        [Preserve]
        public RSuggestionConfiguration()
        {
            this.objectId = Guid.NewGuid().ToString();
        }

    }
}
