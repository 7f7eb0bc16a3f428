using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.RiskAssessment
{
    /// <summary>
    /// A safety data sheet of a node. RiskAssessmentSafetyDataSheetManager downloads it by id and
    /// caches it under hashFilename, or opens it as a link when type is "link".
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentSafetyDataSheet : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Sent as sdsId to download the file.
        /// </summary>
        [JsonProperty("id")]
        public int id { get; set; }

        [JsonProperty("ghId")]
        public int ghId { get; set; }

        /// <summary>
        /// Shown in the list; for a link it is the address without its scheme.
        /// </summary>
        [JsonProperty("filename")]
        public string filename { get; set; }

        /// <summary>
        /// Content hash that names the cached file.
        /// </summary>
        [JsonProperty("hashFilename")]
        public string hashFilename { get; set; }

        [JsonProperty("fileExtension")]
        public string fileExtension { get; set; }

        /// <summary>
        /// Size in bytes; 0 skips the download prompt.
        /// </summary>
        [JsonProperty("fileSize")]
        public double fileSize { get; set; }

        /// <summary>
        /// "link" for a link; anything else is a file.
        /// </summary>
        [JsonProperty("type")]
        public string type { get; set; }

        /// <summary>
        /// Scheme of a link; "https" when empty.
        /// </summary>
        [JsonProperty("linkType")]
        public string linkType { get; set; }

        public override string ToString()
        {
            return filename;
        }
    }
}
