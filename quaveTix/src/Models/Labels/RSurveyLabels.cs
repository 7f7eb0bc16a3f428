/*
 * Stores a set of string values as a Realm object that Newtonsoft.Json serializes in opt-in mode,
 * so a property reaches JSON only through its JsonProperty attribute.
 */
using System;
using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.Labels
{
    /// <summary>
    /// Because serialization is opt-in, a property added here without JsonProperty is still stored
    /// by Realm but is skipped when reading or writing JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RSurveyLabels : RealmObject
    {
        /// <summary>
        /// Defaults to a new GUID string per instance, so separately created objects get distinct
        /// keys unless objectId is assigned explicitly.
        /// </summary>
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty]
        public string userSurveyAdhocExecution { get; set; }
        [JsonProperty]
        public string surPreQuestionText { get; set; }
        [JsonProperty]
        public string surPreQuestionTextPlace { get; set; }
        [JsonProperty]
        public string surPreQuestionTextDepartment { get; set; }
        [JsonProperty]
        public string surPreQuestionTextDate { get; set; }
        [JsonProperty]
        public string surveyCodesChart { get; set; }
        [JsonProperty]
        public string surveysPerMonth { get; set; }
        [JsonProperty]
        public string surveyEmployeeChief { get; set; }
        [JsonProperty]
        public string surveyCounts { get; set; }
        [JsonProperty]
        public string surveyTopQuestions { get; set; }
        [JsonProperty]
        public string surSumQuestions { get; set; }
        [JsonProperty]
        public string surSumPackets { get; set; }
        [JsonProperty]
        public string surSumSurveys { get; set; }

    }
}
