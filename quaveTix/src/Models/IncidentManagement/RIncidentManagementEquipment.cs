/*
 * Realm-persisted equipment item read from JSON through opt-in members; Text is its string form,
 * and IsSelected stays out of JSON.
 */
using System;

using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.IncidentManagement
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementEquipment : RealmObject
    {
        /// <summary>
        /// Each new instance gets a fresh GUID unless the JSON supplies an "ObjectId" value.
        /// </summary>
        [PrimaryKey]
        [JsonProperty]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        public bool IsSelected { get; set; }

        public override string ToString() => Text;

    }
}
