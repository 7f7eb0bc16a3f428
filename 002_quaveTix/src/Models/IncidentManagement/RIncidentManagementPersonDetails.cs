using System;

using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.IncidentManagement
{
    /// <summary>
    /// Details of the affected person, linked from the quick entry as personDetails. No code in
    /// the tree reads or fills a member yet, so it holds only its key.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RIncidentManagementPersonDetails : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();
    }
}
