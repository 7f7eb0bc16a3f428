/*
 * Stores the incident-management default settings as a Realm object that also maps to JSON. Its
 * properties hold no logic; only the constructor acts, giving each new instance a fresh GUID key.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace quaveTix.Models.IncidentManagement
{
    /// <summary>
    /// With opt-in serialization, only members marked JsonProperty are read or written, so a new
    /// property without that attribute never reaches JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementSystemDefault : RealmObject
    {
        /// <summary>
        /// Realm identifies stored records by this value, so two objects with the same objectId
        /// cannot coexist in a realm.
        /// </summary>
        [PrimaryKey]
        [JsonProperty]
        [Preserve]
        public string objectId { get; set; }

        [JsonProperty]
        [Preserve]
        public int type { get; set; }

        [JsonProperty]
        [Preserve]
        public bool typeInjury { get; set; }

        [JsonProperty]
        [Preserve]
        public bool typeAffectedPerson { get; set; }

        [JsonProperty]
        [Preserve]
        public bool typeClassCategory { get; set; }

        [JsonProperty]
        [Preserve]
        public string statusFilter { get; set; }

        [JsonProperty]
        [Preserve]
        public string analysisOption { get; set; }

        [JsonProperty]
        [Preserve]
        public bool bgAddress { get; set; }

        [JsonProperty]
        [Preserve]
        public bool bgCompanyNumber { get; set; }

        [JsonProperty]
        [Preserve]
        public string helpUrl { get; set; }

        [JsonProperty]
        [Preserve]
        public bool helpUrlInNewWindow { get; set; }

        [Preserve]
        public RIncidentManagementSystemDefault()
        {
            // When Json.NET deserializes an instance whose JSON includes objectId, that value
            // replaces this GUID.
            this.objectId = Guid.NewGuid().ToString();
        }
    }
}
