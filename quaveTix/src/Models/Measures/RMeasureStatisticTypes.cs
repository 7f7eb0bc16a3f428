/*
 * Realm object with four integer counters named initiator, responsible, execution and control,
 * mapped opt-in from JSON and referenced from RMeasureStatistic.types.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace quaveTix.Models.Measures {
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class RMeasureStatisticTypes : RealmObject {
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; }
        [JsonProperty]
        public int initiator { get; set; }
        [JsonProperty]
        public int responsible { get; set; }
        [JsonProperty]
        public int execution { get; set; }
        [JsonProperty]
        public int control { get; set; }

        /// <summary>
        /// The GUID key set here is overwritten if the JSON supplies objectId.
        /// </summary>
        [Preserve]
        public RMeasureStatisticTypes() {
            objectId = Guid.NewGuid().ToString();
        }
    }
}
