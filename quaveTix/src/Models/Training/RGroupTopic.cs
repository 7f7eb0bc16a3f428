/*
 * Defines a Realm-persisted topic that can be filled from JSON ("id", "type", "headline",
 * "language") and stored under a locally generated GUID key. Properties keep values in backing
 * fields while unmanaged and go through the Realm accessors once managed. The nested RealmHelper
 * copies those fields into the database when the object is added. Several Ignored properties
 * produce localized display labels, including a mapping from the raw type string to a localized
 * name.
 */
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;
using System;

namespace quaveTix.Models.Training
{
    [Preserve(true, false)]
    [Woven(typeof(RealmHelper))]
    public class RGroupTopic : RealmObject
    {
        #region Constants

        /// <summary>
        /// These three raw type values are the only ones TypeValue recognizes; comparison is exact
        /// and case-sensitive.
        /// </summary>
        private const string TYPE_STANDARD = "standard";
        private const string TYPE_DOCUMENT = "document";
        private const string TYPE_EXTERNAL = "external";

        #endregion

        #region Constructors

        /// <summary>
        /// The GUID key is generated here and is not part of the JSON, so each deserialized topic
        /// gets a new local ObjectId separate from its Id.
        /// </summary>
        [Preserve]
        public RGroupTopic()
        {
            this.ObjectId = Guid.NewGuid().ToString();
        }

        #endregion

        #region Properties

        [PrimaryKey, Preserve, WovenProperty]
        public string ObjectId
        {
            get { return IsManaged ? (string)GetValue("ObjectId") : _ObjectId; }
            set
            {
                if (!IsManaged)
                {
                    _ObjectId = value;
                    RaisePropertyChanged("ObjectId");
                }
                else SetValueUnique("ObjectId", value);
            }
        }

        /// <summary>
        /// Id is an ordinary int column filled from JSON "id"; it is not the primary key.
        /// </summary>
        [JsonProperty("id"), Preserve, WovenProperty]
        public int Id
        {
            get { return IsManaged ? (int)GetValue("Id") : _Id; }
            set
            {
                if (!IsManaged)
                {
                    _Id = value;
                    RaisePropertyChanged("Id");
                }
                else SetValue("Id", value);
            }
        }

        [JsonProperty("type"), Preserve, WovenProperty]
        public string Type
        {
            get { return IsManaged ? (string)GetValue("Type") : _Type; }
            set
            {
                if (!IsManaged)
                {
                    _Type = value;
                    RaisePropertyChanged("Type");
                }
                else SetValue("Type", value);
            }
        }

        [JsonProperty("headline"), Preserve, WovenProperty]
        public string Headline
        {
            get { return IsManaged ? (string)GetValue("Headline") : _Headline; }
            set
            {
                if (!IsManaged)
                {
                    _Headline = value;
                    RaisePropertyChanged("Headline");
                }
                else SetValue("Headline", value);
            }
        }

        [JsonProperty("language"), Preserve, WovenProperty]
        public string Language
        {
            get { return IsManaged ? (string)GetValue("Language") : _Language; }
            set
            {
                if (!IsManaged)
                {
                    _Language = value;
                    RaisePropertyChanged("Language");
                }
                else SetValue("Language", value);
            }
        }

        /// <summary>
        /// Not stored; each read localizes the label and appends a colon, e.g. "ID:" if the
        /// resource text is "ID".
        /// </summary>
        [Ignored]
        public string LabelId
        { get { return Localize.GetString("common_label_id") + ":"; } }

        [Ignored]
        public string LabelType
        { get { return Localize.GetString("common_label_type") + ":"; } }

        /// <summary>
        /// Maps Type to a localized name for display, e.g. "document" to the text of
        /// "group_topic_type_document".
        /// </summary>
        [Ignored]
        public string TypeValue
        {
            get
            {
                switch (Type)
                {
                    case TYPE_STANDARD:
                        return Localize.GetString("group_topic_type_standard");

                    case TYPE_DOCUMENT:
                        return Localize.GetString("group_topic_type_document");

                    case TYPE_EXTERNAL:
                        return Localize.GetString("group_topic_type_external");

                    // Any other value, including null or a different letter case such as
                    // "Standard", yields an empty string rather than an error.
                    default:
                        return string.Empty;
                }
            }
        }

        #endregion

        #region Backing Fields

        string _ObjectId;

        int _Id;

        string _Type;

        string _Headline;

        string _Language;

        #endregion

        #region Realm Weaving helper

        private class RealmHelper : Realms.Weaving.IRealmObjectHelper
        {
            [Preserve]
            public RealmHelper()
            { }

            public RealmObjectBase CreateInstance()
            { return new RGroupTopic(); }

            /// <summary>
            /// Runs once the object is managed, so the setters write to the Realm. With
            /// skipDefaults true, an Id of 0 and null strings are not written. ObjectId is left to
            /// TryGetPrimaryKeyValue.
            /// </summary>
            [Preserve]
            public void CopyToRealm(RealmObjectBase instance, bool update, bool skipDefaults)
            {
                var target = (RGroupTopic)instance;
                if (!skipDefaults || target._Id != default(int))
                    target.Id = target._Id;
                if (!skipDefaults || target._Type != default(string))
                    target.Type = target._Type;
                if (!skipDefaults || target._Headline != default(string))
                    target.Headline = target._Headline;
                if (!skipDefaults || target._Language != default(string))
                    target.Language = target._Language;
            }

            /// <summary>
            /// Always succeeds and returns the GUID ObjectId, not Id.
            /// </summary>
            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var target = (RGroupTopic)instance;
                value = target.ObjectId;
                return true;
            }
        }
        #endregion
    }
}
