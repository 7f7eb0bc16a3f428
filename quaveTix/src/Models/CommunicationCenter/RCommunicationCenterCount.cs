/*
 * Holds communication-center counters and a mandatory-task flag as a Realm object; Json.NET
 * serializes it opt-in, so only [JsonProperty] members are read or written.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace quaveTix.Models.CommunicationCenter
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RCommunicationCenterCount : RealmObject
    {
        [PrimaryKey]
        [JsonProperty] public string ObjectId { get; set; }
        [JsonProperty] public int messagesCount { get; set; }
        [JsonProperty] public int notificationCount { get; set; }
        [JsonProperty] public int tasksCount { get; set; }
        [JsonProperty] public int totalCount { get; set; }
        [JsonProperty] public bool hasMandatoryTasks { get; set; }

        /// <summary>
        /// Each instance created in code gets a fresh GUID string as its primary key.
        /// </summary>
        public RCommunicationCenterCount() => ObjectId = Guid.NewGuid().ToString();
    }
}
