using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.survey
{
    /// <summary>
    /// An answer option of a survey question (RSurveyQuestion.answers). The user's response to it
    /// is linked as userRespond. Ad hoc pre-questions use answers with negative ids.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Realms.Preserve(AllMembers = true)]
    public class RSurveyAnswer : Realms.RealmObject
    {
        /// <summary>
        /// Answer texts that stand for an emoji, shown as the emoji itself. Only a whole answer
        /// text is replaced.
        /// </summary>
        public static readonly Dictionary<string, string> UNICODE_EMOJIS = new Dictionary<string, string>
        {
            { ":)", "\U0001F642" },
            { ":-)", "\U0001F642" },
            { ":D", "\U0001F600" },
            { ":-D", "\U0001F600" },
            { ":|", "\U0001F610" },
            { ":-|", "\U0001F610" },
            { ":(", "\U0001F641" },
            { ":-(", "\U0001F641" },
            { ":'(", "\U0001F622" }
        };

        [PrimaryKey, JsonProperty]
        public string ObjectId { get; set; }

        [JsonProperty]
        public int id { get; set; }

        /// <summary>
        /// The question (RSurveyQuestion.id) this answer belongs to.
        /// </summary>
        [JsonProperty]
        public int sqId { get; set; }

        [JsonProperty]
        public string text { get; set; }

        /// <summary>
        /// "std" for a plain choice; "datefield", "tfield", "textarea", "tfieldduty", ... ask for
        /// an extra input.
        /// </summary>
        [JsonProperty]
        public string type { get; set; }

        /// <summary>
        /// Stays null until the user answers.
        /// </summary>
        [JsonProperty]
        public RSurveyUserResponse userRespond { get; set; }

        /// <summary>
        /// Selection in the multiple choice list; stored on the device only.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// The text the answer list rows show (SurveyExecutionDropdownTemplate).
        /// </summary>
        [Ignored]
        public string AnswerText => text;

        [Realms.Preserve]
        public RSurveyAnswer()
        {
            this.ObjectId = Guid.NewGuid().ToString();
        }

        public override string ToString() => text ?? string.Empty;
    }
}
