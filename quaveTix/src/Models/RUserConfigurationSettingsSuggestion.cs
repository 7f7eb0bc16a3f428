/*
 * Stores one nested show setting as a Realm object keyed by a generated string id, serialized to
 * JSON only through its marked properties.
 */
using System;
using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RUserConfigurationSettingsSuggestion : RealmObject
    {
        #region Properties-------------------------------------
        [PrimaryKey, JsonProperty]
        public string objectId { get; set; }
        [JsonProperty]
        public RUserConfigurationSettingsSuggestionShow show { get; set; }
        #endregion

        #region Helper Functions
        public RUserConfigurationSettingsSuggestion()
        {
            // Only the id is filled in here, so show stays null until assigned.
            objectId = Guid.NewGuid().ToString();
        }
        #endregion
    }
}
