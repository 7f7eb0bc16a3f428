/*
 * Holds the admin password policy as a Realm object that Json.NET can also read and write; with
 * OptIn, only the [JsonProperty] members appear in JSON.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace quaveTix.Models.Password
{
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RPasswordPoliciesAdmin : RealmObject
    {
        [JsonProperty, Preserve, PrimaryKey]
        public string objectId { get; set; }

        [JsonProperty, Preserve]
        public int chronicle { get; set; }

        [JsonProperty, Preserve]
        public int minlen { get; set; }

        [JsonProperty, Preserve]
        public int lower { get; set; }

        [JsonProperty, Preserve]
        public int upper { get; set; }

        [JsonProperty, Preserve]
        public int number { get; set; }

        [JsonProperty, Preserve]
        public int special { get; set; }

        [Preserve]
        public RPasswordPoliciesAdmin()
        {
            // A fresh GUID string gives each new record a unique primary key, and JSON input that
            // carries objectId replaces it after construction.
            objectId = System.Guid.NewGuid().ToString();
        }
    }
}
