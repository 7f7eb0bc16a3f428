/*
 * Realm-persisted key/value setting record, identified by the string objectId primary key rather
 * than by the integer id.
 */
using Realms;

namespace quaveTix.Core
{
    public class RLocalSetting : RealmObject
    {
        [PrimaryKey]
        [Preserve]
        public string objectId { get; set; }

        [Preserve]
        public int id { get; set; }

        [Preserve]
        public string key { get; set; }

        [Preserve]
        public string value { get; set; }

        [Preserve]
        public string ptaEffective { get; set; }

        /// <summary>
        /// Computed constant that the Ignored attribute keeps out of Realm storage.
        /// </summary>
        [Ignored]
        public string QueueItemTitle => "Setting";
    }
}
