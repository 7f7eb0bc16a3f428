/*
 * Realm-persisted comment settings of an instruction config, filled from the JSON keys "active",
 * "afterTopic" and "anonymous". The constructor assigns a new GUID string as the primary key, so
 * each instance created in code is distinct.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.Training.Config
{
    public class RInstructionConfigComment : RealmObject
    {
        public RInstructionConfigComment() => ObjectId = Guid.NewGuid().ToString();

        [PrimaryKey]
        public string ObjectId { get; set; }

        #region Realm models

        [JsonProperty(PropertyName = "active")]
        public bool Active { get; set; }

        [JsonProperty(PropertyName = "afterTopic")]
        public bool AfterTopic { get; set; }

        [JsonProperty(PropertyName = "anonymous")]
        public bool Anonymous { get; set; }

        #endregion
    }
}
