using System;

using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.IncidentManagement
{
    /// <summary>
    /// One entry of the quick entry's injury list. No code in the tree reads or fills a member
    /// yet, so it holds only its key.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementInjury : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();
    }
}
