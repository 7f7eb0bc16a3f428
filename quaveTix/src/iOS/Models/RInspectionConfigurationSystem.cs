/*
 * Realm-stored system flags of the inspection configuration, read by Json.NET from
 * "controllerLiability" and "controllerDefault". ObjectId is serialized too and keeps a new GUID
 * when the JSON has none.
 */
using Realms;
using System;
using Newtonsoft.Json;

namespace quaveTix.iOS.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RInspectionConfigurationSystem : RealmObject
    {
        [PrimaryKey]
        [Preserve]
        [JsonProperty]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("controllerLiability")]
        [Preserve]
        public bool ControllerLiability { get; set; }

        [JsonProperty("controllerDefault")]
        [Preserve]
        public bool ControllerDefault { get; set; }

        [Preserve]
        public RInspectionConfigurationSystem()
        {
        }
    }
}
