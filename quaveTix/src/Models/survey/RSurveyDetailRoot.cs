using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.survey
{
    /// <summary>
    /// Reply of Survey get: one survey with its packet tree (pages, questions, answers). Only one
    /// survey's details are stored at a time.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Realms.Preserve(AllMembers = true)]
    public class RSurveyDetailRoot : Realms.RealmObject
    {
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// The survey (group) id, as in RSurveyAssignment.id.
        /// </summary>
        [JsonProperty]
        public int id { get; set; }

        [JsonProperty]
        public string name { get; set; }

        /// <summary>
        /// "survey", "threesixty" or RSurveyAdhocRoot.TYPE_ADHOC_EXECUTED.
        /// </summary>
        [JsonProperty]
        public string type { get; set; }

        /// <summary>
        /// Welcome text (HTML).
        /// </summary>
        [JsonProperty]
        public string desc { get; set; }

        /// <summary>
        /// Closing text (HTML).
        /// </summary>
        [JsonProperty]
        public string endText { get; set; }

        /// <summary>
        /// Whether a comment may be written on the survey.
        /// </summary>
        [JsonProperty]
        public bool activateComment { get; set; }

        /// <summary>
        /// For a 360 survey: whether the result has to be confirmed.
        /// </summary>
        [JsonProperty]
        public bool toBeConfirmed { get; set; }

        /// <summary>
        /// The root node; lft and rgt span every page of the survey.
        /// </summary>
        [JsonProperty]
        public RSurveyPacketTree packetTree { get; set; }

        [JsonProperty]
        public IList<RSurveyAdhocPreQuestion> preQuestions { get; }
    }
}
