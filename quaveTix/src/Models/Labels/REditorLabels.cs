/*
 * Stores editor label strings as a Realm object with a string primary key, and exchanges them as
 * JSON, where opt-in mode limits serialization to the properties marked JsonProperty.
 */
using Newtonsoft.Json;
using Realms;
using System;
namespace quaveTix.Models.Labels
{
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class REditorLabels : RealmObject
    {
        /// <summary>
        /// Realm uses objectId as the primary key, so each stored object needs a distinct value.
        /// </summary>
        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; }

        [JsonProperty]
        public string topicEditFieldAddPropInfo1 { get; set; }
        [JsonProperty]
        public string topicEditFieldAddPropInfo2 { get; set; }
        [JsonProperty]
        public string dlgTitleTopicOptional { get; set; }
        [JsonProperty]
        public string topiccorrect { get; set; }
        [JsonProperty]
        public string topicwrong { get; set; }
        [JsonProperty]
        public string dlgSaveTopicPermissionOptional { get; set; }
        [JsonProperty]
        public string urTopOptional { get; set; }

        /// <summary>
        /// When JSON is deserialized, the objectId from the JSON replaces the GUID set here.
        /// </summary>
        [Preserve]
        public REditorLabels()
        {
            //Wanneer nieuw object aangemaakt wordt een nieuwe GUID gegenereerd
            //Deze wordt dan gebruikt als Primary key
            this.objectId = Guid.NewGuid().ToString();
        }
    }
}
