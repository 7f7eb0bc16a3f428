/*
 * Holds a password response as a Realm object filled from JSON, with string members for a value, a
 * token, a label and policy text.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace quaveTix.Models.Password
{
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RPasswordResponse : RealmObject
    {
        /// <summary>
        /// A const is neither serialized nor stored in Realm, so this text exists only in code.
        /// </summary>
        public const string VALUE_SUCCESS = "changed";

        [JsonProperty, Preserve, PrimaryKey]
        public string ObjectId { get; set; }

        [JsonProperty, Preserve]
        public string val { get; set; }

        [JsonProperty, Preserve]
        public string token { get; set; }

        [JsonProperty, Preserve]
        public string label { get; set; }

        [JsonProperty, Preserve]
        public string passwordPolicyText { get; set; }

        [Preserve]
        public RPasswordResponse()
        {
            ObjectId = System.Guid.NewGuid().ToString();
        }
    }
}
