/*
 * Stores one suggestion record in Realm and sends it as JSON. Because of opt-in serialization,
 * only members marked JsonProperty reach the JSON. The queue-item members give a title, a
 * localized type label, an id, and form parameters that carry an action name with the record's
 * JSON.
 */
using System;
using System.Collections.Generic;
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.suggestion
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RSuggestion : RealmObject
    {
        public const string CLASS_NAME = "RSuggestion";

        /// <summary>
        /// Realm primary key. It is separate from usId, which is the value GetId returns.
        /// </summary>
        [PrimaryKey]
        [JsonProperty] public string ObjectId { get; set; }
        [JsonProperty] public string usId { get; set; }
        [JsonProperty] public int usUsrId { get; set; }
        [JsonProperty] public string usActualSitu { get; set; }
        [JsonProperty] public string usTargetSitu { get; set; }
        [JsonProperty] public string usTitle { get; set; }
        [JsonProperty] public string usIdea { get; set; }
        [JsonProperty] public int usOrgId { get; set; }
        [JsonProperty] public int usAreaId { get; set; }
        [JsonProperty] public int usCategorie { get; set; }
        [JsonProperty] public string usIsAccepted { get; set; }
        [JsonProperty] public int usCommitteeCnt { get; set; }

        [JsonProperty] public string usStatus { get; set; }
        [JsonProperty] public string usRecStatus { get; set; }
        [JsonProperty] public string usRatedStatus { get; set; }
        [JsonProperty] public string usPayOutStatus { get; set; }

        /// <summary>
        /// Evaluation fields
        /// </summary>
        [JsonProperty] public string usEstCostOfImpl { get; set; }
        [JsonProperty] public string usEstCosts { get; set; }
        [JsonProperty] public string usCostSaving { get; set; }
        [JsonProperty] public string usCostSavingType { get; set; }

        [JsonProperty] public string ptaCreated { get; set; }
        [JsonProperty] public string ptaEffective { get; set; }
        [JsonProperty] public string ptaEnd { get; set; }
        [JsonProperty] public int ptaUserid { get; set; }
        [JsonProperty] public int ptaUseriddelete { get; set; }
        [JsonProperty] public string idHash { get; set; }        

        /// <summary>
        /// JsonIgnore keeps these out of JSON, but without Realm's Ignored attribute they are still
        /// persisted as Realm properties.
        /// </summary>
        [JsonIgnore] public string placeName { get; set; }
        [JsonIgnore] public string categoryName { get; set; }
        

        /// <summary>
        /// Realm and Json.NET use this constructor. Each instance gets its own random GUID, and a
        /// deserialized ObjectId then replaces it.
        /// </summary>
        [Preserve]
        public RSuggestion()
        {
            this.ObjectId = Guid.NewGuid().ToString();
        }

        public RSuggestion(string objectId)
        {
            this.ObjectId = objectId;
        }

        /// <summary>
        /// Only opt-in members are written, so placeName, categoryName and the queue-item getters
        /// never appear in the output.
        /// </summary>
        public string ToJsonObject()
        {
            return JsonConvert.SerializeObject(this);
        }
        

        #region Queue item
        /// <summary>
        /// Ignored keeps these computed, setter-less properties out of the Realm schema.
        /// </summary>
        [Ignored]
        public string QueueItemTitle
        {
            get { return this.usTitle; }
        }

        [Ignored]
        public string QueueItemType
        {
            // The label is looked up on every read, so it follows the current localization.
            get { return Localize.GetString("queue_list_item_suggestion_detail"); }
        }

        /// <summary>
        /// Builds a two-entry form body. For example, action "save" yields ("action","save") and
        /// ("object", the record's JSON). A null suggestion throws when ToJsonObject is called on
        /// it.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetRequestParameters(RSuggestion suggestion, string action)
        {

            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("action", action),
                new KeyValuePair<string, string>("object", suggestion.ToJsonObject())
            };
        }
        /// <summary>
        /// Returns usId rather than the ObjectId primary key.
        /// </summary>
        public string GetId()
        {
            return this.usId;
        }

        #endregion
    }
}
