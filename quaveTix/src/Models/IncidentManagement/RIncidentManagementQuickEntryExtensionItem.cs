/*
 * Uses the same Realm storage and opt-in JSON pattern as the extension record, but has no type
 * member and no field name constants; each new instance gets a random GUID primary key.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.IncidentManagement
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementQuickEntryExtensionItem : RealmObject
    {
		[PrimaryKey]
		[JsonProperty]
        public string objectId { get; set; }
		
		[JsonProperty]
        public int id { get; set; }
		
		[JsonProperty]
        public string field { get; set; }
		
		[JsonProperty]
        public string active { get; set; }
		
        public RIncidentManagementQuickEntryExtensionItem() : base()
        {
            this.objectId = Guid.NewGuid().ToString();
        }
    }
}
