/*
 * Stores a user id and an external-user flag as a Realm object, serialized to JSON through only
 * the opt-in marked members.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.IncidentManagement
{
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class RIncidentManagementUserInfo : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; }
        [JsonProperty]
        public string uId { get; set; }
        [JsonProperty]
        public bool uExternal { get; set; }
        public RIncidentManagementUserInfo()
        {
            // Each new instance gets its own GUID primary key.
            objectId = Guid.NewGuid().ToString();
        }
    }
}
