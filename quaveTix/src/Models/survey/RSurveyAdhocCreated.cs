using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.survey
{
    /// <summary>
    /// A survey the server created from an ad hoc survey (reply of Survey_Adhoc create). It is run
    /// like an assigned survey, with its own id; adhocParentId is the RSurveyAdhocRoot.id.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Realms.Preserve(AllMembers = true)]
    public class RSurveyAdhocCreated : Realms.RealmObject
    {
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty]
        public int id { get; set; }

        [JsonProperty]
        public int adhocParentId { get; set; }

        /// <summary>
        /// RSurveyAdhocRoot.TYPE_ADHOC_EXECUTED.
        /// </summary>
        [JsonProperty]
        public string type { get; set; }

        [JsonProperty]
        public bool anonymous { get; set; }

        /// <summary>
        /// "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        [JsonProperty]
        public string start { get; set; }

        [JsonProperty]
        public string end { get; set; }

        /// <summary>
        /// Set on the device once the survey's details were loaded.
        /// </summary>
        public bool DetailsLoadedFromSam { get; set; }

        /// <summary>
        /// Set on the device once the pre-questions were answered and sent.
        /// </summary>
        public bool PreQuestionsDone { get; set; }
    }
}
