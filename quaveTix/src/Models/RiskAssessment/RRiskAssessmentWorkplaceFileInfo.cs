using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Realms;
using quaveTix.Helper;
using quaveTix.Manager.data.RiskAssessment;
using quaveTix.UI.Helper;
using Xamarin.Forms;

namespace quaveTix.Models.RiskAssessment
{
    /// <summary>
    /// A directive or safety data sheet of a workplace (RiskAssessment_Workplace
    /// getFilesForWorkplace). RiskAssessmentWorkplacePage shows one RiskAssessmentWorkplaceFileInfoFrame
    /// per entry, bound to the display members below.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentWorkplaceFileInfo : RealmObject
    {
        public const string TYPE_DIRECTIVE = "directive";
        public const string TYPE_SAFETY_DATA_SHEET = "sds";

        private const string ICON_LINK = "ic_link_black";
        private const string ICON_FILE = "ic_insert_drive_file_black";
        private const string ICON_DOWNLOAD = "ic_file_download_black";

        private bool isVisible;

        [PrimaryKey]
        [JsonProperty]
        public string objectId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Server id as text; GetId hands it to the download so RootPlaceId can be set afterwards.
        /// </summary>
        [JsonProperty("id")]
        public string id { get; set; }

        /// <summary>
        /// TYPE_DIRECTIVE or TYPE_SAFETY_DATA_SHEET.
        /// </summary>
        [JsonProperty("type")]
        public string type { get; set; }

        /// <summary>
        /// Directive type id; for a safety data sheet its sdsId.
        /// </summary>
        [JsonProperty("typeId")]
        public int typeId { get; set; }

        [JsonProperty("ghrId")]
        public int ghrId { get; set; }

        /// <summary>
        /// File name, or for a link the address without its scheme.
        /// </summary>
        [JsonProperty("title")]
        public string title { get; set; }

        [JsonProperty("dataType")]
        public string dataType { get; set; }

        /// <summary>
        /// Name of the area; also the text of the entry (ToString).
        /// </summary>
        [JsonProperty("area")]
        public string area { get; set; }

        [JsonProperty("areaId")]
        public int areaId { get; set; }

        /// <summary>
        /// The place the file belongs to, a sub-place of the requested workplace or the workplace
        /// itself.
        /// </summary>
        [JsonProperty("placeId")]
        public int placeId { get; set; }

        [JsonProperty("placeName")]
        public string placeName { get; set; }

        [JsonProperty("activityText")]
        public string activityText { get; set; }

        [JsonProperty("isLink")]
        public bool isLink { get; set; }

        [JsonProperty("fileExtension")]
        public string fileExtension { get; set; }

        [JsonProperty("contentMD5")]
        public string contentMD5 { get; set; }

        /// <summary>
        /// Size in bytes; 0 skips the download prompt.
        /// </summary>
        [JsonProperty("fileSize")]
        public double fileSize { get; set; }

        /// <summary>
        /// Format "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        [JsonProperty("ptaEffective")]
        public string ptaEffective { get; set; }

        /// <summary>
        /// Stored locally only: the workplace whose file list delivered this entry.
        /// </summary>
        public int RootPlaceId { get; set; }

        /// <summary>
        /// Second text line, set by the page before the row is shown.
        /// </summary>
        [Ignored]
        public string InfoText { get; set; }

        [Ignored]
        public bool IsActivityTextVisible { get; set; }

        /// <summary>
        /// Rows start hidden and show when their group is expanded or a search matches them.
        /// </summary>
        [Ignored]
        public bool IsVisible
        {
            get => isVisible;
            set
            {
                isVisible = value;
                RaisePropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// The row frame the page created for this entry; it is animated when the group opens.
        /// </summary>
        [Ignored]
        public View View { get; set; }

        /// <summary>
        /// The date part of ptaEffective in the current culture, or the raw text when it does not
        /// parse.
        /// </summary>
        [Ignored]
        public string Date
        {
            get
            {
                if (DateTime.TryParseExact(ptaEffective, DateFormatter.PATTERN_PTA_EFFECTIVE,
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                {
                    return DateFormatter.Format(date);
                }

                return ptaEffective;
            }
        }

        /// <summary>
        /// A link icon for links; otherwise a file icon once the file is in the local cache, and a
        /// download icon before. The page calls UpdateProperty(nameof(IconSource)) after a
        /// download.
        /// </summary>
        [Ignored]
        public string IconSource
        {
            get
            {
                if (isLink)
                {
                    return ICON_LINK;
                }

                return IsFileAvailable ? ICON_FILE : ICON_DOWNLOAD;
            }
        }

        /// <summary>
        /// Directives and safety data sheets with a content hash are cached under the same
        /// hash-and-extension path that RiskAssessmentSafetyDataSheetManager builds.
        /// </summary>
        private bool IsFileAvailable
        {
            get
            {
                if (string.IsNullOrWhiteSpace(contentMD5) || string.IsNullOrWhiteSpace(fileExtension))
                {
                    return false;
                }

                try
                {
                    return File.Exists(RiskAssessmentSafetyDataSheetManager.Instance.GetSafetyDataSheetPath(contentMD5, fileExtension));
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Tells the bindings that a computed property such as IconSource changed.
        /// </summary>
        public void UpdateProperty(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Read by CommonResponseArrayStrategy when the download saves the server ids.
        /// </summary>
        public string GetId()
        {
            return id;
        }

        public override string ToString()
        {
            return area;
        }
    }
}
