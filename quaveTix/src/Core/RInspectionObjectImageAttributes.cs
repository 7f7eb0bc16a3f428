/*
 * Stores image metadata in Realm, namely a hash, a byte size and an extension, tied to an
 * inspection object through a string id.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Core
{
    public class RInspectionObjectImageAttributes : RealmObject
    {
        /// <summary>
        /// Local key, a new GUID string for each instance.
        /// </summary>
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("imageHash")]
        public string ImageHash { get; set; }

        [JsonProperty("fileSize")]
        public long FileSize { get; set; }

        [JsonProperty("extension")]
        public string Extension { get; set; }

        [JsonProperty("inspectionObjectId")]
        public string InspectionObjectId { get; set; }
    }
}
