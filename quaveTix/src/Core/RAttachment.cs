/*
 * RAttachment is an attachment record stored in a Realm database and also read from and written to
 * JSON. Each woven property keeps its value in a private backing field while the object is
 * unmanaged, and reads or writes the realm through GetValue/SetValue once IsManaged is true. The
 * nested RealmHelper builds instances and copies those backing fields into the realm through the
 * same setters. Some JSON names (id, listType, listId, contentMD5) are aliases that forward to
 * stored properties. Ignored properties work out display text from the stored strings: a file
 * extension, queue labels, date visibility and localized dates.
 */
using System;
using Newtonsoft.Json;
using Realms;
using Realms.Weaving;
using quaveTix.Helper;
using System.Security.Cryptography;
using System.IO;
using quaveTix.UI.Helper;
using LocalizationPortableLib;

namespace quaveTix.Core
{
    /// <summary>
    /// OptIn means only members carrying JsonProperty take part in JSON. ObjectId and the local
    /// bookkeeping properties (IsTmp, LocalPath, Queued, IsDeleted and the others without the
    /// attribute) are therefore never sent or read. An object built from JSON keeps the fresh GUID
    /// its constructor gave it.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true, Conditional = false)]
    [Woven(typeof(RealmHelper))]
    public class RAttachment : RealmObject
    {
        /// <summary>
        /// A plain auto-property outside Realm and JSON. Unlike the woven properties it raises no
        /// change notification when set.
        /// </summary>
        [Ignored]
        public string ExtensionImage { get; set; }

        #region classvars

        /// <summary>
        /// Backing fields hold values only while the instance is unmanaged. Once it is managed, the
        /// getters ignore them and read the realm. CopyToRealm reads every field from gaId to
        /// topicExecutionRevisionDate. objectId is instead reported through TryGetPrimaryKeyValue.
        /// </summary>
        private string objectId;
        private int gaId;
        private string title;
        private string file;
        private string fileLinkName;
        private string hash;
        /// <summary>
        /// Rewritten on every read of ExtensionChecked while ExtensionUnsafe is null, so it serves
        /// as scratch space rather than a lasting cache. It is never persisted.
        /// </summary>
        private string extensionChecked;
        private string extension;
        private int relatedId;
        private string relatedType;
        private string type;
        private bool isLink;
        private string linkType;
        private double fileSize;
        private string comment;
        private string date;
        private bool sendInfo;
        private string validFromDate;
        private string validTillDate;
        private string ptaEffective;
        private int isTmp;
        private string relatedObjectId;
        private string relatedHash;
        private string localPath;
        private bool queued;
        private string relatedObjectType;
        private bool isDeleted;
        private bool isSelected;
        private bool alreadyHandled;
        private bool uploadSuccess;
        private string topicExecutionRevisionDate;
        /// <summary>
        /// Backs the Ignored IsVisible property, which uses this field even on managed instances.
        /// </summary>
        private bool isVisible;

        #endregion

        #region properties

        /// <summary>
        /// Primary key of the realm table. The constructor fills it with a new GUID string, so each
        /// instance starts with its own key before it is ever stored.
        /// </summary>
        [PrimaryKey]
        [Preserve]
        [WovenProperty]
        public string ObjectId
        {
            // All woven getters follow this pattern. Managed objects read the current realm value,
            // and unmanaged ones return the backing field. After an object is added to a realm,
            // its backing field can differ from what the getter returns.
            get { return IsManaged ? (string)GetValue("ObjectId") : objectId; }
            set
            {
                if (!IsManaged)
                {
                    objectId = value;
                    // Only the unmanaged branch raises the notification here. The managed branch
                    // hands the write to the Realm call and raises nothing itself.
                    RaisePropertyChanged("ObjectId");
                }
                else
                {
                    // The primary key is written through SetValueUnique, while every other woven
                    // setter in this class uses SetValue.
                    SetValueUnique("ObjectId", value);
                }
            }
        }

        /// <summary>
        /// JSON alias of GaId. Serializing writes the same number under both "id" and "gaId". When
        /// deserializing, whichever of the two keys Json.NET reads later decides the stored value.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get => GaId; set => GaId = value; }

        /// <summary>
        /// Alias of RelatedType, so the value appears in JSON as both "listType" and "relatedType".
        /// </summary>
        [JsonProperty("listType")]
        public string ListType { get => RelatedType; set => RelatedType = value; }

        /// <summary>
        /// Alias of RelatedId, written under both "listId" and "relatedId".
        /// </summary>
        [JsonProperty("listId")]
        public int ListId { get => RelatedId; set => RelatedId = value; }

        /// <summary>
        /// Alias of Hash, so the stored hash is exchanged as both "contentMD5" and "hash".
        /// </summary>
        [JsonProperty("contentMD5")]
        public string ContentMD5 { get => Hash; set => Hash = value; }

        [JsonProperty("gaId")]
        [Preserve]
        [WovenProperty]
        public int GaId
        {
            get { return IsManaged ? (int)GetValue("GaId") : gaId; }
            set
            {
                if (!IsManaged)
                {
                    gaId = value;
                    RaisePropertyChanged("GaId");
                }
                else
                {
                    SetValue("GaId", value);
                }
            }
        }

        [JsonProperty("title")]
        [Preserve]
        [WovenProperty]
        public string Title
        {
            get { return IsManaged ? (string)GetValue("Title") : title; }
            set
            {
                if (!IsManaged)
                {
                    title = value;
                    RaisePropertyChanged("Title");
                }
                else
                {
                    SetValue("Title", value);
                }
            }
        }

        [JsonProperty("file")]
        [Preserve]
        [WovenProperty]
        public string File
        {
            get { return IsManaged ? (string)GetValue("File") : file; }
            set
            {
                if (!IsManaged)
                {
                    file = value;
                    RaisePropertyChanged("File");
                }
                else
                {
                    SetValue("File", value);
                }
            }
        }


        [JsonProperty("fileLinkName")]
        [Preserve]
        [WovenProperty]
        public string FileLinkName
        {
            get { return IsManaged ? (string)GetValue("FileLinkName") : fileLinkName; }
            set
            {
                if (!IsManaged)
                {
                    fileLinkName = value;
                    RaisePropertyChanged("FileLinkName");
                }
                else
                {
                    SetValue("FileLinkName", value);
                }
            }
        }

        /// <summary>
        /// Stored under the realm name "Hash" and reachable through ContentMD5 as well. MD5 and
        /// GetMD5 produce strings in lowercase hex form.
        /// </summary>
        [JsonProperty("hash")]
        [Preserve]
        [WovenProperty]
        public string Hash
        {
            get { return IsManaged ? (string)GetValue("Hash") : hash; }
            set
            {
                if (!IsManaged)
                {
                    hash = value;
                    RaisePropertyChanged("Hash");
                }
                else
                {
                    SetValue("Hash", value);
                }
            }
        }

        /// <summary>
        /// Returns the stored ExtensionUnsafe whenever it is not null, including when it is an
        /// empty string. Only when it is null does it derive a value from FileLinkName, keeping
        /// everything from the last dot onward, dot included. For "report.final.pdf" the last dot
        /// is at index 12 and the length is 16, so Substring(12, 4) yields ".pdf". A blank name, or
        /// a name without a dot, yields an empty string.
        /// </summary>
        [Ignored]
        public string ExtensionChecked
        {
            get
            {
                if (ExtensionUnsafe == null)
                {
                    extensionChecked = string.Empty;
                    // Any exception during the derivation also ends in an empty string rather than
                    // reaching the caller.
                    try
                    {
                        if (!String.IsNullOrWhiteSpace(FileLinkName) && FileLinkName.Contains("."))
                        {
                            int lastIndex = FileLinkName.LastIndexOf(".", StringComparison.Ordinal);
                            extensionChecked = FileLinkName.Substring(lastIndex, FileLinkName.Length - lastIndex);
                        }
                    }
                    catch (Exception)
                    {
                        extensionChecked = string.Empty;
                    }
                    return extensionChecked;
                }
                else
                {
                    return ExtensionUnsafe;
                }


            }
        }

        /// <summary>
        /// The JSON key is "extension" and the realm property is named "ExtensionUnsafe". The
        /// backing field is named "extension", matching the JSON key. ExtensionChecked reads this
        /// value first.
        /// </summary>
        [JsonProperty("extension")]
        [Preserve]
        [WovenProperty]
        public string ExtensionUnsafe
        {
            get { return IsManaged ? (string)GetValue("ExtensionUnsafe") : extension; }
            set
            {
                if (!IsManaged)
                {
                    extension = value;
                    RaisePropertyChanged("ExtensionUnsafe");
                }
                else
                {
                    SetValue("ExtensionUnsafe", value);
                }
            }
        }

        /// <summary>
        /// Exposed to JSON as both "relatedId" and, via ListId, "listId".
        /// </summary>
        [JsonProperty("relatedId")]
        [Preserve]
        [WovenProperty]
        public int RelatedId
        {
            get { return IsManaged ? (int)GetValue("RelatedId") : relatedId; }
            set
            {
                if (!IsManaged)
                {
                    relatedId = value;
                    RaisePropertyChanged("RelatedId");
                }
                else
                {
                    SetValue("RelatedId", value);
                }
            }
        }

        /// <summary>
        /// QueueItemType compares this value with the values of
        /// AttachmentManager.InspectionAttachmentRelationTypes to pick its label.
        /// </summary>
        [JsonProperty("relatedType")]
        [Preserve]
        [WovenProperty]
        public string RelatedType
        {
            get { return IsManaged ? (string)GetValue("RelatedType") : relatedType; }
            set
            {
                if (!IsManaged)
                {
                    relatedType = value;
                    RaisePropertyChanged("RelatedType");
                }
                else
                {
                    SetValue("RelatedType", value);
                }
            }
        }

        [JsonProperty("type")]
        [Preserve]
        [WovenProperty]
        public string Type
        {
            get { return IsManaged ? (string)GetValue("Type") : type; }
            set
            {
                if (!IsManaged)
                {

                    type = value;

                    RaisePropertyChanged("Type");
                }
                else
                {
                    SetValue("Type", value);
                }
            }
        }

        [JsonProperty("isLink")]
        [Preserve]
        [WovenProperty]
        public bool IsLink
        {
            get { return IsManaged ? (bool)GetValue("IsLink") : isLink; }
            set
            {
                if (!IsManaged)
                {
                    isLink = value;
                    RaisePropertyChanged("IsLink");
                }
                else
                {
                    SetValue("IsLink", value);
                }
            }
        }

        [JsonProperty("linkType")]
        [Preserve]
        [WovenProperty]
        public string LinkType
        {
            get { return IsManaged ? (string)GetValue("LinkType") : linkType; }
            set
            {
                if (!IsManaged)
                {
                    linkType = value;
                    RaisePropertyChanged("LinkType");
                }
                else
                {
                    SetValue("LinkType", value);
                }
            }
        }

        /// <summary>
        /// Kept as a double. ToString divides it by 1048576 (1024 × 1024) to show megabytes, so it
        /// is treated there as a byte count.
        /// </summary>
        [JsonProperty("fileSize")]
        [Preserve]
        [WovenProperty]
        public double FileSize
        {
            get { return IsManaged ? (double)GetValue("FileSize") : fileSize; }
            set
            {
                if (!IsManaged)
                {
                    fileSize = value;
                    RaisePropertyChanged("FileSize");
                }
                else
                {
                    SetValue("FileSize", value);
                }
            }
        }

        [JsonProperty("comment")]
        [Preserve]
        [WovenProperty]
        public string Comment
        {
            get { return IsManaged ? (string)GetValue("Comment") : comment; }
            set
            {
                if (!IsManaged)
                {
                    comment = value;
                    RaisePropertyChanged("Comment");
                }
                else
                {
                    SetValue("Comment", value);
                }
            }
        }

        /// <summary>
        /// Kept as a string. IsDateVisible and LocalizeDate expect the "yyyy-MM-dd" form, and treat
        /// "0000-00-00" or blank text as no date.
        /// </summary>
        [JsonProperty("date")]
        [Preserve]
        [WovenProperty]
        public string Date
        {
            get { return IsManaged ? (string)GetValue("Date") : date; }
            set
            {
                if (!IsManaged)
                {
                    date = value;
                    RaisePropertyChanged("Date");
                }
                else
                {
                    SetValue("Date", value);
                }
            }
        }

        [JsonProperty("sendInfo")]
        [Preserve]
        [WovenProperty]
        public bool SendInfo
        {
            get { return IsManaged ? (bool)GetValue("SendInfo") : sendInfo; }
            set
            {
                if (!IsManaged)
                {
                    sendInfo = value;
                    RaisePropertyChanged("SendInfo");
                }
                else
                {
                    SetValue("SendInfo", value);
                }
            }
        }

        /// <summary>
        /// Same string convention as Date. IsValidFromDateVisible and LocalizedValidFromDate read
        /// it.
        /// </summary>
        [JsonProperty("validFromDate")]
        [Preserve]
        [WovenProperty]
        public string ValidFromDate
        {
            get { return IsManaged ? (string)GetValue("ValidFromDate") : validFromDate; }
            set
            {
                if (!IsManaged)
                {
                    validFromDate = value;
                    RaisePropertyChanged("ValidFromDate");
                }
                else
                {
                    SetValue("ValidFromDate", value);
                }
            }
        }

        /// <summary>
        /// Same string convention as Date. IsValidTillDateVisible and LocalizedValidTillDate read
        /// it.
        /// </summary>
        [JsonProperty("validTillDate")]
        [Preserve]
        [WovenProperty]
        public string ValidTillDate
        {
            get { return IsManaged ? (string)GetValue("ValidTillDate") : validTillDate; }
            set
            {
                if (!IsManaged)
                {
                    validTillDate = value;
                    RaisePropertyChanged("ValidTillDate");
                }
                else
                {
                    SetValue("ValidTillDate", value);
                }
            }
        }

        [JsonProperty("ptaEffective")]
        [Preserve]
        [WovenProperty]
        public string PtaEffective
        {
            get { return IsManaged ? (string)GetValue("PtaEffective") : ptaEffective; }
            set
            {
                if (!IsManaged)
                {
                    ptaEffective = value;
                    RaisePropertyChanged("PtaEffective");
                }
                else
                {
                    SetValue("PtaEffective", value);
                }
            }
        }

        /// <summary>
        /// An int rather than a bool. It has no JsonProperty, so it is stored in the realm but
        /// never serialized. The same holds for every woven property from here down to
        /// TopicExecutionRevisionDate.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public int IsTmp
        {
            get { return IsManaged ? (int)GetValue("IsTmp") : isTmp; }
            set
            {
                if (!IsManaged)
                {
                    isTmp = value;
                    RaisePropertyChanged("IsTmp");
                }
                else
                {
                    SetValue("IsTmp", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public string RelatedObjectId
        {
            get { return IsManaged ? (string)GetValue("RelatedObjectId") : relatedObjectId; }
            set
            {
                if (!IsManaged)
                {
                    relatedObjectId = value;
                    RaisePropertyChanged("RelatedObjectId");
                }
                else
                {
                    SetValue("RelatedObjectId", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public string RelatedHash
        {
            get { return IsManaged ? (string)GetValue("RelatedHash") : relatedHash; }
            set
            {
                if (!IsManaged)
                {
                    relatedHash = value;
                    RaisePropertyChanged("RelatedHash");
                }
                else
                {
                    SetValue("RelatedHash", value);
                }
            }
        }

        /// <summary>
        /// GetMD5 opens the file at this path. It must point to a readable file before that call.
        /// </summary>
        [Preserve]
        [WovenProperty]
        public string LocalPath
        {
            get { return IsManaged ? (string)GetValue("LocalPath") : localPath; }
            set
            {
                if (!IsManaged)
                {
                    localPath = value;
                    RaisePropertyChanged("LocalPath");
                }
                else
                {
                    SetValue("LocalPath", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public bool Queued
        {
            get { return IsManaged ? (bool)GetValue("Queued") : queued; }
            set
            {
                if (!IsManaged)
                {
                    queued = value;
                    RaisePropertyChanged("Queued");
                }
                else
                {
                    SetValue("Queued", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public string RelatedObjectType
        {
            get { return IsManaged ? (string)GetValue("RelatedObjectType") : relatedObjectType; }
            set
            {
                if (!IsManaged)
                {
                    relatedObjectType = value;
                    RaisePropertyChanged("RelatedObjectType");
                }
                else
                {
                    SetValue("RelatedObjectType", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public bool IsDeleted
        {
            get { return IsManaged ? (bool)GetValue("IsDeleted") : isDeleted; }
            set
            {
                if (!IsManaged)
                {
                    isDeleted = value;
                    RaisePropertyChanged("IsDeleted");
                }
                else
                {
                    SetValue("IsDeleted", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public bool IsSelected
        {
            get { return IsManaged ? (bool)GetValue("IsSelected") : isSelected; }
            set
            {
                if (!IsManaged)
                {
                    isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
                else
                {
                    SetValue("IsSelected", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public bool AlreadyHandled
        {
            get { return IsManaged ? (bool)GetValue("AlreadyHandled") : alreadyHandled; }
            set
            {
                if (!IsManaged)
                {
                    alreadyHandled = value;
                    RaisePropertyChanged("AlreadyHandled");
                }
                else
                {
                    SetValue("AlreadyHandled", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public bool UploadSuccess
        {
            get { return IsManaged ? (bool)GetValue("UploadSuccess") : uploadSuccess; }
            set
            {
                if (!IsManaged)
                {
                    uploadSuccess = value;
                    RaisePropertyChanged("UploadSuccess");
                }
                else
                {
                    SetValue("UploadSuccess", value);
                }
            }
        }

        [Preserve]
        [WovenProperty]
        public string TopicExecutionRevisionDate
        {
            get { return IsManaged ? (string)GetValue("TopicExecutionRevisionDate") : topicExecutionRevisionDate; }
            set
            {
                if (!IsManaged)
                {
                    topicExecutionRevisionDate = value;
                    RaisePropertyChanged("TopicExecutionRevisionDate");
                }
                else
                {
                    SetValue("TopicExecutionRevisionDate", value);
                }
            }
        }

        /// <summary>
        /// Marked Ignored, so it is not persisted. It always uses the backing field, even on a
        /// managed instance. The value therefore belongs to this object instance only and is lost
        /// when Realm hands out another instance of the same record.
        /// </summary>
        [Ignored]
        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; RaisePropertyChanged("IsVisible"); }
        }

        /// <summary>
        /// Returns Title unchanged.
        /// </summary>
        [Ignored]
        public string QueueItemTitle
        {
            get { return Title; }
        }

        /// <summary>
        /// Picks a localized label for the queue list from RelatedType. The first check skips both
        /// specific lookups when RelatedType is not among the dictionary's values. A match on the
        /// "inspection" or "inventory" entry returns its own label. Every other case, including a
        /// value that matches some other entry, falls through to the generic attachment label.
        /// </summary>
        [Ignored]
        public string QueueItemType
        {
            get
            {
                if (AttachmentManager.InspectionAttachmentRelationTypes.ContainsValue(RelatedType))
                {
                    if (RelatedType.Equals(AttachmentManager.InspectionAttachmentRelationTypes["inspection"]))
                    {
                        return Localize.GetString("queue_list_item_inspection_attachment_detail");
                    }
                    
                    if (RelatedType.Equals(AttachmentManager.InspectionAttachmentRelationTypes["inventory"]))
                    {
                        return Localize.GetString("queue_list_item_inspection_object_attachment");
                    }

                }
                return Localize.GetString("common_label_attachment");
            }
        }

        #endregion

        /// <summary>
        /// Runs for every construction path, including RealmHelper.CreateInstance and JSON
        /// deserialization. Each new instance therefore receives a new GUID key while it is still
        /// unmanaged.
        /// </summary>
        [Preserve]
        public RAttachment()
        {
            ObjectId = Guid.NewGuid().ToString();
        }

        #region MD5

        /// <summary>
        /// Hashes the given bytes and returns the digest as lowercase hex. BitConverter gives
        /// uppercase pairs joined by hyphens, such as "9E-10-…". Removing the hyphens and lowering
        /// the case turns that into "9e10…", always 32 characters for MD5's 16 bytes.
        /// </summary>
        public static string MD5(byte[] bytes)
        {
            string hash;
            using (HashAlgorithm md5 = System.Security.Cryptography.MD5.Create())
            {
                hash = BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "").ToLower();
            }
            return hash;
        }
        /// <summary>
        /// Streams the file at LocalPath through MD5 instead of loading it into memory. It returns
        /// the same lowercase hex format as MD5(byte[]). File.OpenRead throws if LocalPath is null,
        /// empty or names no existing file.
        /// </summary>
        public string GetMD5()
        {
            var fs = System.IO.File.OpenRead(LocalPath);
            MD5CryptoServiceProvider md5cryp = new MD5CryptoServiceProvider();
            byte[] md5data = md5cryp.ComputeHash(fs);
            fs.Close();
            return BitConverter.ToString(md5data).Replace("-", "").ToLower();
        }

        #endregion

        /// <summary>
        /// Shows the title with the size in megabytes to two decimals. A FileSize of 5242880 gives
        /// "Title (5.00 MB)". The decimal separator follows the current culture, because
        /// string.Format is called without a culture.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1:0.00} MB)", Title, FileSize / 1048576);
        }

        /// <summary>
        /// False for null, blank text, or the zero placeholder "0000-00-00". Any other string
        /// counts as visible, even one that LocalizeDate cannot parse.
        /// </summary>
        [Ignored]
        public bool IsDateVisible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Date) && Date != "0000-00-00";
            }
        }

        [Ignored]
        public bool IsValidFromDateVisible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(ValidFromDate) && ValidFromDate != "0000-00-00";
            }
        }

        /// <summary>
        /// Same rule as IsDateVisible, applied to ValidTillDate.
        /// </summary>
        [Ignored]
        public bool IsValidTillDateVisible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(ValidTillDate) && ValidTillDate != "0000-00-00";
            }
        }

        /// <summary>
        /// Appends a colon to the localized text. If the lookup returned null, the result would be
        /// just ":", because string concatenation treats null as empty.
        /// </summary>
        [Ignored]
        public string LabelDate
        {
            get
            {
                return Localize.GetString("attachments_date") + ":";
            }
        }

        /// <summary>
        /// Unlike LabelDate, this label adds no colon and falls back to an empty string if the
        /// localized text is null.
        /// </summary>
        [Ignored]
        public string LabelValidFrom
        {
            get
            {
                return Localize.GetString("instruction_overvie_page_valid_from") ?? "";
            }
        }

        [Ignored]
        public string LabelValidTill
        {
            get
            {
                return Localize.GetString("instruction_overvie_page_valid_until") ?? "";
            }
        }

        /// <summary>
        /// These three properties differ only in which stored string they pass to LocalizeDate.
        /// </summary>
        [Ignored]
        public string LocalizedDate
        {
            get
            {
                return LocalizeDate(Date);
            }
        }

        [Ignored]
        public string LocalizedValidFromDate
        {
            get
            {
                return LocalizeDate(ValidFromDate);
            }
        }

        [Ignored]
        public string LocalizedValidTillDate
        {
            get
            {
                return LocalizeDate(ValidTillDate);
            }
        }

        /// <summary>
        /// Parses a "yyyy-MM-dd" string with DateFormatter and formats it as a short date in the
        /// current culture. Blank input returns an empty string without parsing. A parse failure
        /// writes the exception message to the Logger and also returns an empty string, so callers
        /// never see the exception.
        /// </summary>
        string LocalizeDate(string date)
        {
            if (!string.IsNullOrWhiteSpace(date))
            {
                try
                {
                    DateTime result = quaveTix.Helper.DateFormatter.ParseStringToDateTime(date, "yyyy-MM-dd");
                    return result.ToShortDateString();
                }
                catch (Exception ex)
                {
                    quaveTix.UI.Helper.Logger.WriteLine(ex.Message);
                }
            }
            return string.Empty;

        }

        #region Realm generiertes Helper

        /// <summary>
        /// The helper named by the Woven attribute on the class. Realm uses CreateInstance to
        /// materialize RAttachment objects. CopyToRealm and TryGetPrimaryKeyValue connect the
        /// unmanaged backing fields with the stored record.
        /// </summary>
        class RealmHelper : IRealmObjectHelper
        {
            public RealmObjectBase CreateInstance()
            {
                return new RAttachment();
            }

            /// <summary>
            /// Reads each backing field and assigns it through its property. The write reaches the
            /// realm only when the instance is already managed, because only then do the setters
            /// call SetValue. When skipDefaults is true, fields still at their default (0, null,
            /// false, 0.0) are skipped. For example, gaId = 7 is copied while a null title is not.
            /// When skipDefaults is false, every field is written. Ignored members and objectId are
            /// not part of this copy.
            /// </summary>
            [Preserve]
            public void CopyToRealm(RealmObjectBase instance, bool update, bool skipDefaults)
            {
                var managedInstance = (RAttachment)instance;
                if (!skipDefaults || managedInstance.gaId != default(int))
                {
                    managedInstance.GaId = managedInstance.gaId;
                }
                if (!skipDefaults || managedInstance.title != default(string))
                {
                    managedInstance.Title = managedInstance.title;
                }
                if (!skipDefaults || managedInstance.file != default(string))
                {
                    managedInstance.File = managedInstance.file;
                }
                if (!skipDefaults || managedInstance.fileLinkName != default(string))
                {
                    managedInstance.FileLinkName = managedInstance.fileLinkName;
                }
                if (!skipDefaults || managedInstance.hash != default(string))
                {
                    managedInstance.Hash = managedInstance.hash;
                }
                if (!skipDefaults || managedInstance.extension != default(string))
                {
                    managedInstance.ExtensionUnsafe = managedInstance.extension;
                }
                if (!skipDefaults || managedInstance.relatedId != default(int))
                {
                    managedInstance.RelatedId = managedInstance.relatedId;
                }
                if (!skipDefaults || managedInstance.relatedType != default(string))
                {
                    managedInstance.RelatedType = managedInstance.relatedType;
                }
                if (!skipDefaults || managedInstance.type != default(string))
                {
                    managedInstance.Type = managedInstance.type;
                }
                if (!skipDefaults || managedInstance.isLink != default(bool))
                {
                    managedInstance.IsLink = managedInstance.isLink;
                }
                if (!skipDefaults || managedInstance.linkType != default(string))
                {
                    managedInstance.LinkType = managedInstance.linkType;
                }
                if (!skipDefaults || managedInstance.fileSize != default(double))
                {
                    managedInstance.FileSize = managedInstance.fileSize;
                }
                if (!skipDefaults || managedInstance.comment != default(string))
                {
                    managedInstance.Comment = managedInstance.comment;
                }
                if (!skipDefaults || managedInstance.date != default(string))
                {
                    managedInstance.Date = managedInstance.date;
                }
                if (!skipDefaults || managedInstance.sendInfo != default(bool))
                {
                    managedInstance.SendInfo = managedInstance.sendInfo;
                }
                if (!skipDefaults || managedInstance.validFromDate != default(string))
                {
                    managedInstance.ValidFromDate = managedInstance.validFromDate;
                }
                if (!skipDefaults || managedInstance.validTillDate != default(string))
                {
                    managedInstance.ValidTillDate = managedInstance.validTillDate;
                }
                if (!skipDefaults || managedInstance.ptaEffective != default(string))
                {
                    managedInstance.PtaEffective = managedInstance.ptaEffective;
                }
                if (!skipDefaults || managedInstance.isTmp != default(int))
                {
                    managedInstance.IsTmp = managedInstance.isTmp;
                }
                if (!skipDefaults || managedInstance.relatedObjectId != default(string))
                {
                    managedInstance.RelatedObjectId = managedInstance.relatedObjectId;
                }
                if (!skipDefaults || managedInstance.relatedHash != default(string))
                {
                    managedInstance.RelatedHash = managedInstance.relatedHash;
                }
                if (!skipDefaults || managedInstance.localPath != default(string))
                {
                    managedInstance.LocalPath = managedInstance.localPath;
                }
                if (!skipDefaults || managedInstance.queued != default(bool))
                {
                    managedInstance.Queued = managedInstance.queued;
                }
                if (!skipDefaults || managedInstance.relatedObjectType != default(string))
                {
                    managedInstance.RelatedObjectType = managedInstance.relatedObjectType;
                }
                if (!skipDefaults || managedInstance.isDeleted != default(bool))
                {
                    managedInstance.IsDeleted = managedInstance.isDeleted;
                }
                if (!skipDefaults || managedInstance.isSelected != default(bool))
                {
                    managedInstance.IsSelected = managedInstance.isSelected;
                }
                if (!skipDefaults || managedInstance.alreadyHandled != default(bool))
                {
                    managedInstance.AlreadyHandled = managedInstance.alreadyHandled;
                }
                if (!skipDefaults || managedInstance.uploadSuccess != default(bool))
                {
                    managedInstance.UploadSuccess = managedInstance.uploadSuccess;
                }
                if (!skipDefaults || managedInstance.topicExecutionRevisionDate != default(string))
                {
                    managedInstance.TopicExecutionRevisionDate = managedInstance.topicExecutionRevisionDate;
                }
            }

            /// <summary>
            /// Supplies ObjectId as the primary key and always reports success. On an unmanaged
            /// instance this is the GUID assigned by the constructor, unless it was set afterwards.
            /// </summary>
            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
            {
                var managedInstance = (RAttachment)instance;
                value = managedInstance.ObjectId;
                return true;
            }

            /// <summary>
            /// An empty constructor marked Preserve, so the linker keeps it for Realm to create the
            /// helper.
            /// </summary>
            [Preserve]
            public RealmHelper()
            {
            }
        }

        #endregion

    }

}
