/*
 * Realm record that stores when the last download happened, as text; lastDownload starts null
 * until a value is written.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace quaveTix.Core
{
    public class RDownloadInfo : RealmObject
    {
        [PrimaryKey]
        public string objectId { get; set; } = Guid.NewGuid().ToString();
        public string lastDownload { get; set; } = null;
        public static string CLASS_NAME = typeof(RDownloadInfo).Name;
    }
}
