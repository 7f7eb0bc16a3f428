/*
 * Holds one set of inspection label strings as a record that Realm can store and Newtonsoft.Json
 * can read or write. Because the class opts in member by member, only members marked JsonProperty
 * take part in JSON. Preserve keeps the members from being stripped by the linker.
 */
using Newtonsoft.Json;
using System;
using Realms;

#pragma warning disable CS1591

namespace quaveTix.Models.Labels
{
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RInspectionLabels : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        [Preserve]
        public string objectId { get; set; }

        [JsonProperty]
        [Preserve]
        public string inspCatInfo1 { get; set; }

        [JsonProperty]
        [Preserve]
        public string inspCatInfo2 { get; set; }

        [JsonProperty]
        [Preserve]
        public string inspCatInfo3 { get; set; }

        [JsonProperty]
        [Preserve]
        public string ilbMainInventorySerial { get; set; }

        [JsonProperty]
        [Preserve]
        public string ilbMainInventoryInvNumber { get; set; }

        [JsonProperty]
        [Preserve]
        public string MaintenanceLogStatus0 { get; set; }

        [JsonProperty]
        [Preserve]
        public string MaintenanceLogStatus1 { get; set; }

        [JsonProperty]
        [Preserve]
        public string MaintenanceLogStatus2 { get; set; }

        [Preserve]
        public RInspectionLabels()
        {
            // Each new instance gets a fresh GUID string as its primary key. When JSON that holds
            // objectId is read, the constructor runs first and the JSON value then replaces this
            // one.
            objectId = Guid.NewGuid().ToString();
        }
    }
}
