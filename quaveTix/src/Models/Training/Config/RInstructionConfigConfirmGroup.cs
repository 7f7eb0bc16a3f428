/*
 * Realm-persisted group settings nested under a confirmation config: an integer "time" plus three
 * flags read from JSON. The constructor gives each instance a new GUID string as its primary key,
 * which Realm uses to tell stored objects apart.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.Training.Config
{
    public class RInstructionConfigConfirmGroup : RealmObject
    {
        public RInstructionConfigConfirmGroup() => ObjectId = Guid.NewGuid().ToString();

        [PrimaryKey]
        public string ObjectId { get; set; }

        #region Realm models

        [JsonProperty(PropertyName = "time")]
        public int Time { get; set; }

        [JsonProperty(PropertyName = "default")]
        public bool Default { get; set; }

        [JsonProperty(PropertyName = "forFuture")]
        public bool ForFuture { get; set; }

        [JsonProperty(PropertyName = "cancel")]
        public bool Cancel { get; set; }

        #endregion
    }
}
