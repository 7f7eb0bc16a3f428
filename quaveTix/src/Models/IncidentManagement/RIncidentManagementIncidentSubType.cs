/*
 * Realm-persisted incident subtype whose opt-in JSON keys are the lowercase property names
 * themselves.
 */
using System;

using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.IncidentManagement
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementIncidentSubType : RealmObject
    {

        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; }

        [JsonProperty]
        public int id { get; set; }

        [JsonProperty]
        public int typeId { get; set; }

        [JsonProperty]
        public string labelDefault { get; set; }

        /// <summary>
        /// Each instance starts with a unique GUID primary key, which a JSON "objectId" value
        /// overwrites during deserialization.
        /// </summary>
        public RIncidentManagementIncidentSubType()
        {
            objectId = Guid.NewGuid().ToString();
        }

        public override string ToString() => labelDefault;

    }
}
