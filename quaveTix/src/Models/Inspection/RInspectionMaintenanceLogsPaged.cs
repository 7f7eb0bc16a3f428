using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Realms;
using quaveTix.Core;

namespace quaveTix.Models.Inspection
{
    /// <summary>
    /// One page of maintenance log entries, and how many the server has in all. Only the latest
    /// page is kept.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RInspectionMaintenanceLogsPaged : RealmObject
    {
        [PrimaryKey] public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("maintenanceLogs")]
        public IList<RInspectionMaintenanceLogDetails> MaintenanceLogs { get; }

        [JsonProperty("totalCount")]
        public int TotalCount { get; set; }

        /// <summary>
        /// The number of entries on this page.
        /// </summary>
        [Ignored]
        public int Count => MaintenanceLogs.Count;
    }
}
