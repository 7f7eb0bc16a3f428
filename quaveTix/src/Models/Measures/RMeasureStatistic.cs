/*
 * Realm record pairing a gmStatus string with a count and a link to an RMeasureStatisticTypes
 * object, keyed by a GUID set in the constructor.
 */
using Newtonsoft.Json;
using Realms;
using realm = Realms;
using System;

namespace quaveTix.Models.Measures {
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class RMeasureStatistic : RealmObject {
        [PrimaryKey]
        [JsonProperty]
        public string ObjectId { get; set; }
        [JsonProperty]
        public string gmStatus { get; set; }
        [JsonProperty]
        public int number { get; set; }
        /// <summary>
        /// Stored as a Realm link; it stays null when the JSON omits it.
        /// </summary>
        [JsonProperty]
        public RMeasureStatisticTypes types { get; set; }

        [Preserve]
        public RMeasureStatistic() {
            ObjectId = Guid.NewGuid().ToString();
        }
    }
}
