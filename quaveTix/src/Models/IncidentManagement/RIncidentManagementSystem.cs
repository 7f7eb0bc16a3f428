/*
 * Groups the default, quick-entry and show settings into one Realm record keyed by a random GUID
 * string, and serializes only the members marked JsonProperty.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.IncidentManagement
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementSystem : RealmObject
    {
		[PrimaryKey]
		[JsonProperty]
        public string objectId { get; set; }
		
		/// <summary>
		/// The @ prefix lets the C# keyword default serve as a property name; the JSON name is
		/// "default".
		/// </summary>
		[JsonProperty]
        public RIncidentManagementSystemDefault @default { get; set; }
		
		[JsonProperty]
        public RIncidentManagementSystemQuickEntry fastEntry { get; set; }
		
		[JsonProperty]
        public RIncidentManagementSystemShow show { get; set; }
		
        public RIncidentManagementSystem() : base()
        {
            this.objectId = Guid.NewGuid().ToString();
        }
    }
}
