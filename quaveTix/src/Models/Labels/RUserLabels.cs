/*
 * Holds two string values in a Realm object keyed by a GUID string, and JSON serialization covers
 * only the members marked JsonProperty.
 */
using System;
using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.Labels
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RUserLabels : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty]
        public string UserCenterOpen { get; set; }
        [JsonProperty]
        public string UserCenterDone { get; set; }


    }
}
