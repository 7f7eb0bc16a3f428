using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.Training.Config
{
    /// <summary>
    /// The "system" part of the training configuration (RInstructionConfigSystem.Config).
    /// </summary>
    public class RInstructionConfig : RealmObject
    {
        /// <summary>
        /// Every new record gets a random key unless JSON sets ObjectId.
        /// </summary>
        public RInstructionConfig() => ObjectId = Guid.NewGuid().ToString();

        [PrimaryKey]
        public string ObjectId { get; set; }

        #region Realm models

        /// <summary>
        /// Comment settings; null when the JSON has no "comment" object.
        /// </summary>
        [JsonProperty(PropertyName = "comment")]
        public RInstructionConfigComment Comment { get; set; }

        /// <summary>
        /// Confirmation settings; null when the JSON has no "confirm" object.
        /// </summary>
        [JsonProperty(PropertyName = "confirm")]
        public RInstructionConfigConfirm Confirm { get; set; }

        /// <summary>
        /// Whether a started training may be continued later at the page where it stopped.
        /// </summary>
        [JsonProperty(PropertyName = "continue")]
        public bool Continue { get; set; }

        #endregion
    }
}
