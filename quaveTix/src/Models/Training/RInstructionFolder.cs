using System;
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.Training
{
    /// <summary>
    /// A folder of optional trainings (Training_Optional getAllRelevantFolderByUser).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RInstructionFolder : RealmObject
    {
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty(PropertyName = "fId")] public int fId { get; set; }

        [JsonProperty(PropertyName = "fName")] public string fName { get; set; }

        /// <summary>
        /// The parent folder's fId.
        /// </summary>
        [JsonProperty(PropertyName = "fpid")] public int fpid { get; set; }

        /// <summary>
        /// Whether the folder has sub folders.
        /// </summary>
        [JsonProperty(PropertyName = "expandable")] public bool expandable { get; set; }

        [Ignored]
        public string LabelId => Localize.GetString("common_label_id") + ":";

        public override string ToString() => IsValid ? fName ?? string.Empty : string.Empty;
    }
}
