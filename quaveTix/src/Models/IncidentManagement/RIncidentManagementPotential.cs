using System;

using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.IncidentManagement
{
    /// <summary>
    /// A damage potential. ListSelectionOverlayPotentialTemplate shows labelDefault in color.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementPotential : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Server id; the quick entry sends it as potential, and GetPotentials sorts by it.
        /// </summary>
        [JsonProperty("id")]
        public int id { get; set; }

        [JsonProperty("labelDefault")]
        public string labelDefault { get; set; }

        /// <summary>
        /// A colour name or hex text such as "Black" or "#ff0000", bound as the label's TextColor.
        /// GetPotentials sets "Black" when the first stored potential has none.
        /// </summary>
        [JsonProperty("color")]
        public string color { get; set; }

        public override string ToString() => labelDefault;
    }
}
