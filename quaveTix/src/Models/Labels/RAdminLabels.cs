/*
 * Two Realm-persisted label records whose string properties are filled from JSON and stored
 * locally; each gets a fresh GUID primary key when constructed.
 */
using Realms;
using System;
using Newtonsoft.Json;

namespace quaveTix.Models.Labels {
    /// <summary>
    /// OptIn means Newtonsoft.Json reads or writes only members marked JsonProperty, so any new
    /// property needs that attribute to round-trip.
    /// </summary>
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class RAdminLabels : RealmObject {
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; }
        [JsonProperty]
        public string userEditFieldCostctr { get; set; }
        [JsonProperty]
        public string userEditFieldCostctr2 { get; set; }
        [JsonProperty]
        public string userEditFieldInfo1 { get; set; }
        [JsonProperty]
        public string userEditFieldInfo2 { get; set; }
        [JsonProperty]
        public string userEditFieldInfo3 { get; set; }
        [JsonProperty]
        public string userEditFieldInfo4 { get; set; }
        [JsonProperty]
        public string userEditFieldExtEmployee { get; set; }
        [JsonProperty]
        public string userEditFieldExtEmployeeShort { get; set; }
        [JsonProperty]
        public string orgPropInfo1 { get; set; }
        [JsonProperty]
        public string orgPropInfo2 { get; set; }
        [JsonProperty]
        public string usrRightsTeamleader { get; set; }
        [JsonProperty]
        public string usrRightsManager { get; set; }
        [JsonProperty]
        public string extUserCompany { get; set; }

        /// <summary>
        /// Preserve keeps this parameterless constructor from being stripped by the linker; both
        /// Realm and the JSON deserializer need it to create instances.
        /// </summary>
        [Preserve]
        public RAdminLabels() {
            // During deserialization this GUID is assigned first and then replaced if the payload
            // carries objectId, so only objects without one keep the generated key.
            objectId = Guid.NewGuid().ToString();
        }
    }

    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class RCertificateLabels : RealmObject {
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; }
        [JsonProperty]
        public string certStdFskConfirmDriverLicense { get; set; }
        [JsonProperty]
        public string certStdFskDescNameOfChief { get; set; }
        [JsonProperty]
        public string infoMsgQR { get; set; }

        [Preserve]
        public RCertificateLabels() {
            objectId = Guid.NewGuid().ToString();
        }
    }
}
