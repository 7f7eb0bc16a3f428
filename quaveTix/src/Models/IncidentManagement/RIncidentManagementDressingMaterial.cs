/*
 * Realm-persisted dressing material entry whose JSON fields are mapped by Newtonsoft opt-in
 * serialization; its label serves as its string form.
 */
using System;

using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.IncidentManagement
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementDressingMaterial : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("uid")]
        public int UId { get; set; }

        [JsonProperty("admId")]
        public int AdmId { get; set; }

        [JsonProperty("labelDefault")]
        public string LabelDefault { get; set; }

        /// <summary>
        /// This has no JsonProperty, so the selection state is kept in the Realm object but is
        /// never read from or written to JSON.
        /// </summary>
        public bool IsSelected { get; set; } = default(bool);

        public override string ToString() => LabelDefault;

    }
}
