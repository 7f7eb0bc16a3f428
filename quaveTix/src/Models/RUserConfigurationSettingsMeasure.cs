/*
 * Stores two boolean selection flags as a Realm object keyed by a string id; opt-in JSON
 * serialization reads and writes only the properties marked JsonProperty.
 */
using System;
using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RUserConfigurationSettingsMeasure : RealmObject
    {
        #region Properties-------------------------------------
        [PrimaryKey, JsonProperty]
        public string objectId { get; set; }
        [JsonProperty]
        public bool userSelectionUserOwn { get; set; }
        [JsonProperty]
        public bool userTreeSelectionUserOwn { get; set; }
        #endregion

        #region Helper Functions
        public RUserConfigurationSettingsMeasure()
        {
            // Each constructed object gets a fresh GUID as its primary key; when deserialized, a
            // supplied objectId replaces it afterwards.
            objectId = Guid.NewGuid().ToString();
        }
        #endregion


    }
}
