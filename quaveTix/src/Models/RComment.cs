using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models
{
    /// <summary>
    /// A comment as the server returns it after Message_Message create. The reply is only checked
    /// for holding at least one; nothing is stored.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RComment : RealmObject
    {
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty]
        public int id { get; set; }
    }
}
