/*
 * Stores one medic contact (company, address and contact person) as a Realm object that is also
 * mapped to JSON keys prefixed with "e". Each new instance gets a random GUID as its Realm primary
 * key, kept apart from the numeric Id.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.IncidentManagement
{
    /// <summary>
    /// With opt-in serialization, only members marked JsonProperty are read or written.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RIncidentManagementMedic : RealmObject
    {
        /// <summary>
        /// A new instance gets a fresh GUID, which deserialization replaces if the JSON carries an
        /// "ObjectId" key.
        /// </summary>
        [PrimaryKey]
        [JsonProperty]
        [Preserve]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Id is not the primary key, so two stored records may share one Id.
        /// </summary>
        [JsonProperty("eId")]
        [Preserve]
        public int Id { get; set; }

        [JsonProperty("eCompany")]
        [Preserve]
        public string Company { get; set; }

        [JsonProperty("eAddress")]
        [Preserve]
        public string Address { get; set; }

        [JsonProperty("eZip")]
        [Preserve]
        public string Zip { get; set; }

        [JsonProperty("eCity")]
        [Preserve]
        public string City { get; set; }

        [JsonProperty("eContactTitle")]
        [Preserve]
        public string ContactTitle { get; set; }

        [JsonProperty("eContactName")]
        [Preserve]
        public string ContactName { get; set; }

        [JsonProperty("eContactFirstname")]
        [Preserve]
        public string ContactFirstname { get; set; }

        [JsonProperty("eContactPhone")]
        [Preserve]
        public string ContactPhone { get; set; }

        [JsonProperty("eContactEmail")]
        [Preserve]
        public string ContactEmail { get; set; }

        /// <summary>
        /// Returns Company as is, which may be null when that field was never set.
        /// </summary>
        public override string ToString() => Company;
    }
}
