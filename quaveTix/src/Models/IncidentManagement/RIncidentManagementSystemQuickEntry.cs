/*
 * Stores the quick-entry settings of the incident-management system as a Realm object that also
 * maps to JSON. Every property is a plain persisted flag or string with no logic of its own. The
 * constructor only assigns a fresh GUID primary key.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace quaveTix.Models.IncidentManagement
{
    /// <summary>
    /// Only members marked JsonProperty are serialized or deserialized, so a new setting needs that
    /// attribute to appear in JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementSystemQuickEntry : RealmObject
    {
        /// <summary>
        /// This is the Realm primary key, so adding a second object with an existing objectId
        /// collides with the stored record.
        /// </summary>
        [PrimaryKey]
        [JsonProperty]
        [Preserve]
        public string objectId { get; set; }

        [JsonProperty]
        [Preserve]
        public bool withoutType { get; set; }

        [JsonProperty]
        [Preserve]
        public bool attachment { get; set; }

        [JsonProperty]
        [Preserve]
        public bool userOptional { get; set; }

        [JsonProperty]
        [Preserve]
        public string userOptionalDefault { get; set; }

        [JsonProperty]
        [Preserve]
        public string userDefault { get; set; }

        [JsonProperty]
        [Preserve]
        public bool userTree { get; set; }

        [JsonProperty]
        [Preserve]
        public bool userTreeOwnHierarchySearch { get; set; }

        [JsonProperty]
        [Preserve]
        public bool userTreeOwnHierarchy { get; set; }

        [JsonProperty]
        [Preserve]
        public bool classCategory { get; set; }

        [JsonProperty]
        [Preserve]
        public bool overview { get; set; }

        [JsonProperty]
        [Preserve]
        public bool typesCategory { get; set; }

        [JsonProperty]
        [Preserve]
        public bool active { get; set; }

        [JsonProperty]
        [Preserve]
        public bool showAsModuleBtn { get; set; }

        [JsonProperty]
        [Preserve]
        public bool activeByOrg { get; set; }

        [JsonProperty]
        [Preserve]
        public bool recordUserName { get; set; }

        [JsonProperty]
        [Preserve]
        public bool anonym { get; set; }

        [JsonProperty]
        [Preserve]
        public bool anonymisationDefault { get; set; }

        [JsonProperty]
        [Preserve]
        public bool affectedPerson { get; set; }

        [JsonProperty]
        [Preserve]
        public bool injury { get; set; }

        /// <summary>
        /// Realm needs a public parameterless constructor, and Preserve keeps the linker from
        /// removing it in trimmed builds.
        /// </summary>
        [Preserve]
        public RIncidentManagementSystemQuickEntry()
        {
            // If deserialized JSON carries objectId, it overwrites this GUID.
            this.objectId = Guid.NewGuid().ToString();
        }
    }
}
