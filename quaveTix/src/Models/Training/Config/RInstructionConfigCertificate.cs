/*
 * Realm-persisted certificate settings of an instruction config, read from the JSON keys "show"
 * and "visitorShow". Each new instance gets a fresh GUID string as its primary key.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.Training.Config
{
    public class RInstructionConfigCertificate : RealmObject
    {
        public RInstructionConfigCertificate() => ObjectId = Guid.NewGuid().ToString();

        [PrimaryKey]
        public string ObjectId { get; set; }

        #region Realm model

        [JsonProperty(PropertyName = "show")]
        public bool Show { get; set; }

        [JsonProperty(PropertyName = "visitorShow")]
        public bool VisitorShow { get; set; }

        #endregion
    }
}
