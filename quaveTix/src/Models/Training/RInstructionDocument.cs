using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.Training
{
    /// <summary>
    /// Meta data of the document of a document training (Document get). Tid and Revision are
    /// stamped on the device after the download, so a later offline start finds the record; Path
    /// is where the file was saved.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RInstructionDocument : RealmObject
    {
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// The file extension without the dot, e.g. "pdf"; names the saved file and gives its
        /// mime type.
        /// </summary>
        [JsonProperty("fileExtension")]
        public string FileExtension { get; set; }

        /// <summary>
        /// The training (topic) id.
        /// </summary>
        public string Tid { get; set; }

        /// <summary>
        /// The revision date of the training.
        /// </summary>
        public string Revision { get; set; }

        /// <summary>
        /// Local file path; empty until the file is downloaded.
        /// </summary>
        public string Path { get; set; }
    }
}
