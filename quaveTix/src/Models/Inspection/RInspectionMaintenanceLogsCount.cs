/*
 * Realm-stored record holding a total count read from the JSON key totalCount.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.Inspection
{
    [Preserve(AllMembers = true)]
    public class RInspectionMaintenanceLogsCount : RealmObject
    {
        /// <summary>
        /// Each new instance gets a fresh GUID string as its primary key.
        /// </summary>
        [PrimaryKey] public string ObjectId { get; set; } = Guid.NewGuid().ToString();
        [JsonProperty("totalCount")]
        public int TotalCount { get; set; }
    }
}
