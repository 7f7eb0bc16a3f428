/*
 * Realm-stored inspection configuration that Json.NET fills from the keys "system",
 * "checklistTitle" and "maintenanceTypes". Opt-in serialization reads and writes only these
 * attributed properties.
 */
using System.Collections.Generic;
using Realms;
using Newtonsoft.Json;
using System;

namespace quaveTix.iOS.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RInspectionConfiguration : RealmObject
    {
        [PrimaryKey]
        [Preserve]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("system")]
        [Preserve]
        public RInspectionConfigurationSystem System { get; set; }

        [JsonProperty("checklistTitle")]
        [Preserve]
        public IList<RInspectionConfigurationInspectionType> InspectionType { get; }

        [JsonProperty("maintenanceTypes")]
        [Preserve]
        public IList<string> MaintenanceTypes { get; }

        [Preserve]
        public RInspectionConfiguration()
        {
        }
    }
}
