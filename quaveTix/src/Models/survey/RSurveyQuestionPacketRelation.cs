/*
 * A Realm-persisted, JSON-mapped record that links a survey question to a packet by pairing the
 * question ids and an embedded question object with audit fields. Each new instance gets a random
 * string key, so records can be stored before any server id is known.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace quaveTix.Models.survey
{
    /// <summary>
    /// With OptIn, only members tagged JsonProperty are serialized, and here that includes the
    /// local key.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RSurveyQuestionPacketRelation : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        public string ObjectId { get; set; }

        [JsonProperty]
        public int id { get; set; }

        [JsonProperty]
        public int sqId { get; set; }

        [JsonProperty]
        public int sptId { get; set; }

        [JsonProperty]
        public RSurveyQuestion question { get; set; }

        [JsonProperty]
        public string ptaCreated { get; set; }

        [JsonProperty]
        public string ptaEffective { get; set; }

        [JsonProperty]
        public int ptaUserid { get; set; }

        [JsonProperty]
        public int ptaUseriddelete { get; set; }
        #region constructors
        [Preserve]
        public RSurveyQuestionPacketRelation()
        {
            // A new GUID string per construction keeps the primary key unique. Deserialized JSON
            // that carries ObjectId overwrites it.
            ObjectId = Guid.NewGuid().ToString();
        }
        #endregion
    }
}
