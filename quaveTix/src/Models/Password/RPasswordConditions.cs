/*
 * Realm-persisted models that split password settings into user and admin parts.
 * RPasswordConditions keeps each part as a plain string, while RPasswordPolicies links to separate
 * user and admin policy objects. Both opt in to JSON, so only members marked JsonProperty are read
 * or written.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.Password
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RPasswordConditions : RealmObject
    {
        #region Properties

        [JsonProperty]
        [PrimaryKey]
        [Preserve]
        public string objectId { get; set; }

        [JsonProperty]
        [Preserve]
        public string user { get; set; }

        [JsonProperty]
        [Preserve]
        public string admin { get; set; }

        #endregion

        #region Inits

        [Preserve]
        public RPasswordConditions()
        {
            // A fresh Guid gives each new instance its own primary key. When Newtonsoft
            // deserializes, it calls this constructor first and then overwrites objectId with any
            // incoming value.
            objectId = Guid.NewGuid().ToString();
        }

        #endregion
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class RPasswordPolicies : RealmObject
    {
        #region Properties

        [JsonProperty]
        [PrimaryKey]
        [Preserve]
        public string objectId { get; set; }

        [JsonProperty]
        [Preserve]
        public RPasswordPoliciesUser user { get; set; }

        [JsonProperty]
        [Preserve]
        public RPasswordPoliciesAdmin admin { get; set; }

        #endregion

        #region Inits

        [Preserve]
        public RPasswordPolicies()
        {
            objectId = Guid.NewGuid().ToString();
        }

        #endregion
    }
}
