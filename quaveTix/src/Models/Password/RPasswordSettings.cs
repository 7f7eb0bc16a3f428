/*
 * Groups password policies and conditions under one Realm object keyed by a generated GUID string
 * and read from JSON as nested objects.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace quaveTix.Models.Password
{
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RPasswordSettings : RealmObject
    {
        [JsonProperty, Preserve, PrimaryKey]
        public string objectId { get; set; }

        /// <summary>
        /// Realm keeps this as a link to another object, which may be null.
        /// </summary>
        [JsonProperty, Preserve]
        public RPasswordPolicies policies { get; set; }

        [JsonProperty, Preserve]
        public RPasswordConditions conditions { get; set; }


        [Preserve]
        public RPasswordSettings()
        {
            objectId = System.Guid.NewGuid().ToString();
        }
    }
}
