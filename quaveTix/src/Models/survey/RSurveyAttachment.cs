using System;
using Realms;
using Newtonsoft.Json;

namespace quaveTix.Models.survey
{
    #region attachments


    /// <summary>
    /// This class is a copy of attachments in surveyanswers collection. This is needed due to a known issue in the realms library.
    /// The issue occurs when the attachments list in a certain media answer is updated using the native SaM calls. 
    /// https://github.com/realm/realm-dotnet/issues/1488
    /// Realms.RealmObject.ReloadSchema() => recommended in the ticket but can't wrap my head around on how to make it work.
    /// I am hoping it will not interfere with the sync opertions since these attachments are just a copy of the actual media file.
    /// It does not work if the list is synced online and it will always return the same value.
    /// </summary>       
    [JsonObject(MemberSerialization.OptIn)]
    public class RSurveyAttachment : RealmObject
    {
        /// <summary>
        /// Assign primary key
        /// </summary>
        [PrimaryKey]
        public string objectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// attachments: id
        /// </summary>
        [JsonProperty]
        public int id { get; set; }

        /// <summary>
        /// attachments: listType
        /// </summary>
        [JsonProperty]
        public string listType { get; set; }

        /// <summary>
        /// attachments: listId
        /// </summary>
        [JsonProperty]
        public int listId { get; set; }

        /// <summary>
        /// attachments: type
        /// </summary>
        [JsonProperty]
        public string type { get; set; }

        /// <summary>
        /// attachments: fileLinkName
        /// </summary>
        [JsonProperty]
        public string fileLinkName { get; set; }

        /// <summary>
        /// attachments: linkType
        /// </summary>
        [JsonProperty]
        public string linkType { get; set; }

        /// <summary>
        /// attachments: title
        /// </summary>
        [JsonProperty]
        public string title { get; set; }

        /// <summary>
        /// attachments: comment
        /// </summary>
        [JsonProperty]
        public string comment { get; set; }

        /// <summary>
        /// attachments: contentMD5
        /// </summary>
        [JsonProperty]
        public string contentMD5 { get; set; }

        /// <summary>
        /// attachments: fileSize
        /// </summary>
        [JsonProperty]
        public int fileSize { get; set; }

        /// <summary>
        /// attachments: localPath
        /// </summary>
        public string localPath { get; set; }

        /// <summary>
        /// attachments: surveyAnswerId
        /// This identifies the surveyAnswerId to which this survey attachment relates
        /// </summary>
        public string surveyAnswerId { get; set; }

        /// <summary>
        /// attachments: alreadyHandled
        /// </summary>
        public bool alreadyHandled { get; set; }
    }
    #endregion

}
