/*
 * Realm-persisted model for one survey question, mapped to JSON with opt-in serialization. It
 * holds the question text and layout settings, a managed list of answers and a link to one user
 * response. The string constants are the values meant for type, displayType and answerField.
 * Nothing here checks that those fields actually hold one of them, so code reading these fields
 * should allow for other strings.
 */
using Newtonsoft.Json;
using Realms;
using System;
using System.Collections.Generic;

namespace quaveTix.Models.survey
{
    [JsonObject(MemberSerialization.OptIn)]
    [Realms.Preserve(AllMembers = true)]
    public class RSurveyQuestion: Realms.RealmObject
    {
        /// <summary>
        ///     Constants
        /// </summary>
        public static readonly string CLASS_NAME = "RSurveyQuestion";
        /// <summary>
        /// Values meant for displayType.
        /// </summary>
        public const string DISPLAY_TYPE_DROPDOWN = "dropdown";
        public const string DISPLAY_TYPE_RADIO = "radio";
        public const string DISPLAY_TYPE_CHECKBOX = "checkbox";

        /// <summary>
        /// Values meant for type. The stored values are these short codes, so compare against the
        /// constants, not the spelled-out names.
        /// </summary>
        public const string ANSWER_TYPE_MULTI_SELECTION = "mc";
        public const string ANSWER_TYPE_SINGLE_SELECTION = "std";
        public const string ANSWER_TYPE_FREE = "free";
        /// <summary>
        /// Values meant for answerField.
        /// </summary>
        public const string ANSWER_FIELD_TYPE_DUTY = "duty";
        public const string ANSWER_FIELD_TYPE_YES = "y";
        public const string ANSWER_FIELD_TYPE_NO = "n";

        [PrimaryKey, JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public string ObjectId { get; set; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public int id { get; set; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public int suaId { get; set; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public string freeId { get; set; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public int sfId { get; set; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public bool anonymous { get; set; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public string type { get; set; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public string text { get; set; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public string answerField { get; set; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public string displayType { get; set; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public int maxchoices { get; set; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public string align { get; set; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public bool optional { get; set; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public string labelAlign { get; set; }

        /// <summary>
        /// Get-only Realm list, filled in place rather than assigned.
        /// </summary>
        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public IList<RSurveyAnswer> answers { get; }

        /// <summary>
        /// A single linked object, unlike the answers list. It stays null until a response is set.
        /// </summary>
        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public RSurveyUserResponse userRespond { get; set; }

        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public string ptaCreated { get; set; }
        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public string ptaEffective { get; set; }
        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public int ptaUserid { get; set; }
        [JsonProperty, Realms.Preserve, Realms.WovenProperty]
        public int ptaUseriddelete { get; set; }


        [Realms.Preserve]
        public RSurveyQuestion()
        {
            // Gives every new question a distinct GUID string primary key before it is added to a
            // realm. Deserialized JSON that carries ObjectId overwrites it.
            this.ObjectId = Guid.NewGuid().ToString();
        }

    }
}
