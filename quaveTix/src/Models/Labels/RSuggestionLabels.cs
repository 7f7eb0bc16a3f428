/*
 * Defines a Realm-persisted record of string values that Newtonsoft.Json reads and writes.
 * Serialization is opt-in, so only members marked with JsonProperty take part, and each record is
 * keyed by objectId.
 */
using System;
using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.Labels
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RSuggestionLabels : RealmObject
    {
        /// <summary>
        /// Each new instance gets a fresh GUID string as its primary key; deserialized JSON that
        /// carries an objectId replaces that default.
        /// </summary>
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty]
        public string kvpFrmCostSaving { get; set; }
        [JsonProperty]
        public string kvpFrmEstCosts { get; set; }
        [JsonProperty]
        public string UserCenterQSNewSuggestion { get; set; }
        [JsonProperty]
        public string kvpAssessmentClass { get; set; }
        [JsonProperty]
        public string kvpAssessmentClasses { get; set; }
        [JsonProperty]
        public string kvpAssessmentImp { get; set; }
        [JsonProperty]
        public string kvpAssessmentFreq { get; set; }
        [JsonProperty]
        public string kvpHint2fNohl { get; set; }
        [JsonProperty]
        public string kvpAssessmentMatrixSelect { get; set; }

    }
}
