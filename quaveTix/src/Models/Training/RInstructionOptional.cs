/*
 * Realm-persisted record of an optional instruction, filled from JSON, that can be converted into
 * an RInstruction and shown in a selectable list. Numeric fields are kept as ints here and turned
 * into strings by ToInstruction. Members marked Ignored are not stored by Realm: they supply the
 * localized type label, the selection state and the background color bound to it. Getters first
 * check IsValid, so a deleted Realm object yields empty values instead of being read.
 */
using System;
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;
using quaveTix.Helper;
using Xamarin.Forms;

namespace quaveTix.Models.Training
{
    /// <summary>
    /// OptIn means only members with JsonProperty take part in JSON, so FolderId and the selection
    /// state are never serialized.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RInstructionOptional : RealmObject
    {
        private bool isSelected;

        [PrimaryKey]
        [JsonProperty(PropertyName = "ObjectId")]
        public string ObjectId { get; set; }

        [JsonProperty(PropertyName = "utId")] public int utId { get; set; }
        [JsonProperty(PropertyName = "utTid")] public int utTid { get; set; }

        [JsonProperty(PropertyName = "tType")] public string tType { get; set; }
        [JsonProperty(PropertyName = "utHeadline")] public string utHeadline { get; set; }
        [JsonProperty(PropertyName = "utStart")] public string utStart { get; set; }
        [JsonProperty(PropertyName = "utEnd")] public string utEnd { get; set; }
        [JsonProperty(PropertyName = "utPages")] public int utPages { get; set; }
        [JsonProperty(PropertyName = "utCanStart")] public int utCanStart { get; set; }
        [JsonProperty(PropertyName = "utStatus")] public string utStatus { get; set; }
        [JsonProperty(PropertyName = "ptaEffective")] public string ptaEffective { get; set; }
        [JsonProperty(PropertyName = "utRevisiondate")] public string utRevisiondate { get; set; }
        [JsonProperty(PropertyName = "utSpecialStatus")] public string utSpecialStatus { get; set; }
        [JsonProperty(PropertyName = "idHash")] public string idHash { get; set; }
        
        /// <summary>
        /// Persisted by Realm, but with no JsonProperty it is neither read from nor written to
        /// JSON, so it has to be set in code.
        /// </summary>
        public int FolderId { get; set; }

        public RInstructionOptional() => ObjectId = Guid.NewGuid().ToString();
        
        /// <summary>
        /// Builds a new RInstruction: the int fields become strings, so a utId of 42 gives "42",
        /// while string fields are copied unchanged.
        /// </summary>
        public RInstruction ToInstruction()
        {
            // The properties of an invalid Realm object must not be read, so an empty RInstruction
            // is returned instead.
            if (!IsValid)
            {
                return new RInstruction();
            }
            
            return new RInstruction
            {
                utId = utId.ToString(),
                utTid = utTid.ToString(),
                tType = tType,
                utHeadline = utHeadline,
                utStart = utStart,
                utEnd = utEnd,
                utPages = utPages.ToString(),
                utCanStart = utCanStart.ToString(),
                utStatus = utStatus,
                ptaEffective = ptaEffective,
                utRevisiondate = utRevisiondate,
                utSpecialStatus = utSpecialStatus,
                idHash = idHash
            };
        }
        
        #region Getter
        [Ignored]
        public string Type
        {
            get
            {
                if (!IsValid)
                {
                    return string.Empty;
                }
                
                // A tType of "document" yields the localized document label, while null or any
                // other value matches no case and falls through to an empty string.
                switch (tType)
                {
                    case "standard":
                        return LabelInstruction;
                    case "document":
                        return LabelDocument;
                    case "external":
                        return LabelExternal;
                }

                return string.Empty;
            }
        }

        [Ignored]
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                // Only BackgroundColor is announced, so bindings on the color refresh when the
                // selection changes.
                RaisePropertyChanged(nameof(BackgroundColor));
            }
        }

        [Ignored]
        public Color BackgroundColor => IsSelected ? Colors.SAM_CDC : Color.Transparent;
        
        /// <summary>
        /// Lets list controls show the headline, and an invalid object shows as empty.
        /// </summary>
        public override string ToString() => IsValid ? utHeadline : string.Empty;
        #endregion


        #region Labels

        [Ignored]
        public string LabelId => Localize.GetString("common_label_id") + ":";

        [Ignored]
        public string LabelType => Localize.GetString("common_label_type") + ":";

        [Ignored]
        public string LabelInstruction => Localize.GetString("dashboard_item_type_training");

        [Ignored]
        public string LabelDocument => Localize.GetString("common_label_document");

        [Ignored]
        public string LabelExternal => Localize.GetString("group_topic_type_external");

        #endregion
    }
}
