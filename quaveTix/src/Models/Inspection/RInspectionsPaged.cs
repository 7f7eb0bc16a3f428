using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Realms;
using quaveTix.Core;

namespace quaveTix.Models.Inspection
{
    /// <summary>
    /// One page of an object's inspections, and how many the server has in all. Only the latest
    /// page is kept.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RInspectionsPaged : RealmObject
    {
        [PrimaryKey] public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("inspections")]
        public IList<RInspectionDetails> Inspections { get; }

        [JsonProperty("totalCount")]
        public int TotalCount { get; set; }
    }
}
