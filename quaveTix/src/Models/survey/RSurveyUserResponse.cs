/*
 * A Realm-persisted record of one user's answer to a survey question: the answer ids, its text,
 * the selection flag, score and weight, plus linked measures, attachments and an ad hoc relation.
 * It converts itself to JSON, and only members tagged for JSON take part.
 */
using Newtonsoft.Json;
using Realms;
using quaveTix.Core;
using System;
using System.Collections.Generic;

namespace quaveTix.Models.survey
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RSurveyUserResponse : RealmObject
    {
        /// <summary>
        /// This key has no JsonProperty, so under OptIn it is never written to or read from JSON
        /// and stays local to the device store.
        /// </summary>
        [PrimaryKey]
        public string ObjectId { get; set; }
        [JsonProperty]
        public int id { get; set; }

        [JsonProperty]
        public int suaId { get; set; }

        [JsonProperty]
        public int sqId { get; set; }

        [JsonProperty]
        public int sptId { get; set; }

        [JsonProperty]
        public int suagId { get; set; }

        [JsonProperty]
        public int uid { get; set; }

        [JsonProperty]
        public int saId { get; set; }

        [JsonProperty]
        public string saAnswerText { get; set; }

        [JsonProperty]
        public bool saSelected { get; set; }

        [JsonProperty]
        public int saScore { get; set; }

        [JsonProperty]
        public int saWeight { get; set; }

        /// <summary>
        /// This number is untagged, so it is kept in Realm but left out of JSON.
        /// </summary>
        public string suuNumber { get; set; }

        [JsonProperty]
        public int oid { get; set; }

        /// <summary>
        /// This role is untagged, so it is stored locally only.
        /// </summary>
        public string userRole { get; set; }

        /// <summary>
        /// The creation stamp is untagged here, so it is excluded from JSON.
        /// </summary>
        public string ptaCreated { get; set; }

        [JsonProperty]
        public string ptaEffective { get; set; }

        [JsonProperty]
        public int ptaUserid { get; set; }

        [JsonProperty]
        public int ptaUseriddelete { get; set; }

        /// <summary>
        /// This list is get-only because Realm supplies the list instance. Items are added to it
        /// rather than replaced.
        /// </summary>
        [JsonProperty]
        public IList<RSurveyMeasureRelation> measureRelations { get; }
   
        [JsonProperty]
        public IList<RAttachment> attachments { get; }

        [JsonProperty]
        public RSurveyAdhocRelation relation { get; set; }

        #region constructors
        [Preserve]
        public RSurveyUserResponse()
        {
            ObjectId = Guid.NewGuid().ToString();
        }
        #endregion

        public string ToJson()
        {
            // The output follows the OptIn rule, so the local key, the number, the role and the
            // creation stamp are left out.
            return JsonConvert.SerializeObject(this);
        }
    }
}
