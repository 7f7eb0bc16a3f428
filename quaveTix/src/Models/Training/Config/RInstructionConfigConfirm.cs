/*
 * Realm-persisted confirmation settings of an instruction config: an "active" flag plus a nested
 * group object, keyed by a GUID string from the constructor.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.Training.Config
{
    public class RInstructionConfigConfirm : RealmObject
    {
        public RInstructionConfigConfirm() => ObjectId = Guid.NewGuid().ToString();

        [PrimaryKey]
        public string ObjectId { get; set; }

        #region Realm models

        [JsonProperty(PropertyName = "active")]
        public bool Active { get; set; }

        /// <summary>
        /// Stored as a Realm link to a separate group object, and null until it is assigned.
        /// </summary>
        [JsonProperty(PropertyName = "group")]
        public RInstructionConfigConfirmGroup Group { get; set; }

        #endregion
    }
}
