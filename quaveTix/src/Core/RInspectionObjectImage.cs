/*
 * Stores an image entry in Realm as an id and a path under a locally generated GUID key, and
 * offers a localized queue title that is not stored.
 */
using System;
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Core
{
    public class RInspectionObjectImage : RealmObject
    {
        #region Properties.
        /// <summary>
        /// Local key, a new GUID string for each instance, and separate from the JSON id.
        /// </summary>
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }
        #endregion Properties.

        #region Getter.
        [Ignored]
        public string QueueItemTitle
        {
            get
            {
                return Localize.GetString("queue_list_item_inspection_object_image");
            }
        }
        #endregion Getter.
    }
}
