using System;
using System.Collections.Generic;

using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.IncidentManagement
{
    /// <summary>
    /// Reply of Accident_Configuration getAll. Adding it to Realm also stores every linked object,
    /// which fills the tables that IncidentManagementManager and the quick entry read with
    /// All&lt;T&gt;().
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementConfiguration : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("system")]
        public RIncidentManagementSystem system { get; set; }

        [JsonProperty("bodyPart")]
        public IList<RIncidentManagementBodyPart> bodyPart { get; }

        /// <summary>
        /// AssignOtherBodyPartsAndInjuryTypes marks these parts as IsOtherBodyPart after each
        /// download.
        /// </summary>
        [JsonProperty("bodyPartOther")]
        public IList<RIncidentManagementBodyPart> bodyPartOther { get; }

        [JsonProperty("injuryType")]
        public IList<RIncidentManagementInjuryType> injuryType { get; }

        /// <summary>
        /// AssignOtherBodyPartsAndInjuryTypes marks these types as IsOtherInjury after each
        /// download.
        /// </summary>
        [JsonProperty("injuryTypeOther")]
        public IList<RIncidentManagementInjuryType> injuryTypeOther { get; }

        [JsonProperty("incidentType")]
        public IList<RIncidentManagementIncidentType> incidentType { get; }

        [JsonProperty("incidentTypeClass")]
        public IList<RIncidentManagementIncidentTypeClass> incidentTypeClass { get; }

        [JsonProperty("incidentSubType")]
        public IList<RIncidentManagementIncidentSubType> incidentSubType { get; }

        [JsonProperty("potential")]
        public IList<RIncidentManagementPotential> potential { get; }

        [JsonProperty("placeExtension")]
        public IList<RIncidentManagementPlaceExtension> placeExtension { get; }

        [JsonProperty("dressingMaterial")]
        public IList<RIncidentManagementDressingMaterial> dressingMaterial { get; }
    }
}
