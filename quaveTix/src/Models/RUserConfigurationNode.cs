using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models
{
    /// <summary>
    /// One allowed organisation node of RUserConfiguration. A person belongs to it when the id
    /// occurs in the person's RUsers.Path.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RUserConfigurationNode : RealmObject
    {
        [PrimaryKey, JsonProperty]
        public string objectId { get; set; }

        [JsonProperty]
        public string id { get; set; }

        public RUserConfigurationNode()
        {
            objectId = Guid.NewGuid().ToString();
        }
    }
}
