/*
 * Realm object holding one count; OptIn serialization limits JSON to ObjectId and count.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.Measures
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RMeasureCount:RealmObject     
    {
        [PrimaryKey]
        [JsonProperty]
        public string ObjectId {get; set;}

        [JsonProperty]
        public int count { get; set; }

        public RMeasureCount()
        {
            // Each new instance gets a fresh random key.
            ObjectId=Guid.NewGuid().ToString();
        }
    }
    }
