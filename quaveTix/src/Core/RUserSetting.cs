/*
 * Defines a Realm-stored key/value setting whose properties carry Newtonsoft JSON names, so the
 * JSON fields "id", "key", "value" and "ptaEffective" fill them.
 */
using Realms;
using Newtonsoft.Json;

namespace quaveTix.Core
{
    [Preserve(AllMembers = true)]
    public class RUserSetting : RealmObject
    {
        public const string CLASS_NAME = "RUserSetting";

        [PrimaryKey][Preserve] public string ObjectId { get; set; }
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("key")] public string Key { get; set; }
        [JsonProperty("value")] public string Value { get; set; }
        [JsonProperty("ptaEffective")] public string PtaEffective { get; set; }

        /// <summary>
        /// Assigns a new GUID string as the primary key, so each constructed setting gets a
        /// distinct key unless a caller overwrites it.
        /// </summary>
        public RUserSetting()
        {
            ObjectId = System.Guid.NewGuid().ToString();
        }
    }
}
