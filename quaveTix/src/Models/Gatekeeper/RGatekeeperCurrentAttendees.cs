/*
 * Groups the current gatekeeper attendees with a total count in one Realm object keyed by a
 * constructor-assigned GUID.
 */
using Newtonsoft.Json;
using Realms;
using System;
using System.Collections.Generic;

namespace quaveTix.Models.Gatekeeper
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RGatekeeperCurrentAttendees : RealmObject
    {
        [PrimaryKey]
        [JsonProperty] public string objectId { get; set; }
        /// <summary>
        /// Realm requires get-only lists; Json.NET fills the existing list.
        /// </summary>
        [JsonProperty] public IList<RGatekeeperAttendee> currentVisitors { get; }
        [JsonProperty] public int totalCount { get; set; }

        public RGatekeeperCurrentAttendees() => objectId = Guid.NewGuid().ToString();
    }
}
