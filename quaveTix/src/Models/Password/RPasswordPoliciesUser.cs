/*
 * Holds the user password policy with the same integer members as the admin record, stored in
 * Realm and mapped to JSON only through its opt-in [JsonProperty] members.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.Password
{
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RPasswordPoliciesUser : RealmObject
    {
        /// <summary>
        /// Realm identifies each stored row by this string, so two rows cannot share it.
        /// </summary>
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
        public RPasswordPoliciesUser()
        {
            objectId = System.Guid.NewGuid().ToString();
        }
    }
}
