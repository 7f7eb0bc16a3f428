using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Core
{
    /// <summary>
    /// One right of the signed-in account, e.g. Right "urEditMeasure" with Value "y". Only the
    /// value "y" grants the right.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RUserRights : RealmObject
    {
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("right")]
        public string Right { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
