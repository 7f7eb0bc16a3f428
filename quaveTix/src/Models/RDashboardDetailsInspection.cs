using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models
{
    /// <summary>
    /// The details of a dashboard entry of type "inspection": an inspection due for an object.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RDashboardDetailsInspection : RealmObject
    {
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("serienNr")]
        public string SerienNr { get; set; }

        /// <summary>
        /// 0 open, 1 due soon, any other value done.
        /// </summary>
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("typeName")]
        public string TypeName { get; set; }

        /// <summary>
        /// "y" once the inspection is done; such entries are not listed.
        /// </summary>
        [JsonProperty("result")]
        public string Result { get; set; }

        /// <summary>
        /// The full path of the object's place, e.g. "Site/Hall 2", compared with RPlace.FullPath.
        /// </summary>
        [JsonProperty("placeName")]
        public string PlaceName { get; set; }
    }
}
