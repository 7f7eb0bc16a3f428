/*
 * Holds one witness's identity, phone numbers, comment and eyewitness flag as a Realm object,
 * serialized to JSON through opt-in members, with a GUID key set on construction.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.IncidentManagement
{
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class RIncidentManagementWitness : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; }
        [JsonProperty]
        public int awUid { get; set; }
        [JsonProperty]
        public string awName { get; set; }//Nachname
        [JsonProperty]
        public string awFirstname { get; set; }//Vorname
        [JsonProperty]
        public string awPhone { get; set; }
        [JsonProperty]
        public string awMobil { get; set; }
        [JsonProperty]
        public string awComment { get; set; }
        [JsonProperty]
        public bool awEyeWitness { get; set; }
        public RIncidentManagementWitness()
        {
            objectId = Guid.NewGuid().ToString();
        }
        public override string ToString()
        {
            // Joins surname, comma and first name, so "A" and "B" yield "A, B"; a null part is
            // concatenated as empty text.
            return awName + ", " + awFirstname;
        }
    }
}
