/*
 * Realm-persisted first-aid participant record, mapped from JSON by opt-in Newtonsoft attributes
 * and keyed by a locally generated GUID string.
 */
using System;

using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.IncidentManagement
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementFirstAidUser : RealmObject
    {

        /// <summary>
        /// Each construction draws a new GUID, and an "ObjectId" value in the JSON replaces it
        /// during deserialization.
        /// </summary>
        [PrimaryKey]
        [JsonProperty]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("aId")]
        public int AId { get; set; }

        [JsonProperty("uId")]
        public int UId { get; set; }

        [JsonProperty("external")]
        public bool External { get; set; }

        [JsonProperty("uName")]
        public string UName { get; set; }

        [JsonProperty("uFirstname")]
        public string UFirstname { get; set; }

        [JsonProperty("uNameWithComment")]
        public string UNameWithComment { get; set; }

        [JsonProperty("organisation")]
        public string Organisation { get; set; }

        [JsonProperty("uPhone")]
        public string UPhone { get; set; }

        [JsonProperty("uEmail")]
        public string UEmail { get; set; }

        /// <summary>
        /// Stays false when the payload omits "firstAttendingDoctor".
        /// </summary>
        [JsonProperty("firstAttendingDoctor")]
        public bool FirstAttendingDoctor { get; set; } = false;

        /// <summary>
        /// Yields "name, firstname", with a null part becoming empty: UName "Doe" with a null
        /// UFirstname gives "Doe, ".
        /// </summary>
        public override string ToString() => UName + ", " + UFirstname;

    }
}
