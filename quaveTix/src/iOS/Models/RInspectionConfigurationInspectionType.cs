/*
 * One inspection type in the configuration, stored in Realm and filled by Json.NET from the keys
 * id, name, default, defaultId and checklists. Unlike the parent's key, ObjectId carries
 * [JsonProperty], so it is serialized as "ObjectId" and a value in the JSON replaces the generated
 * GUID.
 */
using Realms;
using System;
using Newtonsoft.Json;

namespace quaveTix.iOS.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RInspectionConfigurationInspectionType : RealmObject
    {
        [PrimaryKey]
        [Preserve]
        [JsonProperty]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("id")]
        [Preserve]
        public int Id { get; set; }

        [JsonProperty("name")]
        [Preserve]
        public string Name { get; set; }

        [JsonProperty("default")]
        [Preserve]
        public bool Default { get; set; }

        [JsonProperty("defaultId")]
        [Preserve]
        public string DefaultId { get; set; }

        /// <summary>
        /// Held as one string rather than a list.
        /// </summary>
        [JsonProperty("checklists")]
        [Preserve]
        public string Checklists { get; set; }

        [Preserve]
        public RInspectionConfigurationInspectionType()
        {
        }

    }
}
