/*
 * Stores one inspection object in Realm and fills it from JSON, mapping only the members marked
 * JsonProperty because serialization is opt-in, so ObjectId and DownloadDateTimeOffset stay
 * local-only. Members marked Ignored are left out of Realm storage and build display text from the
 * stored fields through Localize and LabelManager. CopyValues overwrites the JSON-mapped fields
 * from another instance, and RefreshForOverview then raises change notifications so bound views
 * redraw the overview texts.
 */
using System;
using Realms;
using quaveTix.UI.Helper;
using quaveTix.Helper;
using Newtonsoft.Json;
using LocalizationPortableLib;
using quaveTix.Models.Labels;
using quaveTix.Manager.data;

namespace quaveTix.Core
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RInspectionObject : RealmObject
    {
        /// <summary>
        /// Local key, a new GUID string for each instance, and separate from the JSON-mapped Oid.
        /// </summary>
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        public DateTimeOffset DownloadDateTimeOffset { get; set; } = new DateTimeOffset(DateTime.Now);

        [JsonProperty("idHash")]
        public string IdHash { get; set; }

        [JsonProperty("oid")]
        public string Oid { get; set; }

        [JsonProperty("desc")]
        public string Desc { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        [JsonProperty("inventarNr")]
        public string InventarNr { get; set; }

        [JsonProperty("serienNr")]
        public string SerienNr { get; set; }

        [JsonProperty("place")]
        public string Place { get; set; }

        [JsonProperty("placeId")]
        public int PlaceId { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("categoryId")]
        public int CategoryId { get; set; }

        [JsonProperty("ptaEffective")]
        public string PtaEffective { get; set; }

        [JsonProperty("nextInspectionDate")]
        public string NextInspectionDate { get; set; }

        [JsonProperty("imageHash")]
        public string ImageHash { get; set; }

        [JsonProperty("categoryPath")]
        public string CategoryPath { get; set; }

        [JsonProperty("openInspectionsCount")]
        public int OpenInspectionsCount { get; set; }

        /// <summary>
        /// Always returns a value and never throws. An empty or null string, or any exception from
        /// the parser, yields the same fixed fallback date, and parse failures are only logged.
        /// </summary>
        public DateTime ParsedNextInspectionDate
        {
            get
            {
                if (!string.IsNullOrEmpty(NextInspectionDate))
                {
                    try
                    {
                        return DateFormatter.ParseStringToDateTime(NextInspectionDate, "yyyy-MM-dd");
                    }
                    catch (Exception e)
                    {
                        Logger.WriteLine(e.Message);
                        return DateFormatter.ParseStringToDateTime("1970-01-01", "yyyy-MM-dd");
                    }
                }
                else
                {
                    return DateFormatter.ParseStringToDateTime("1970-01-01", "yyyy-MM-dd");
                }
            }
        }

        #region Getter.


        /// <summary>
        /// Whitespace-only values count as missing.
        /// </summary>
        [Ignored]
        public bool HasInventoryNumber
        {
            get
            {
                return !string.IsNullOrWhiteSpace(InventarNr);
            }
        }

        [Ignored]
        public bool HasSerialNumber
        {
            get
            {
                return !string.IsNullOrWhiteSpace(SerienNr);
            }
        }

        /// <summary>
        /// True only when both the inventory number and the serial number are null, empty or
        /// whitespace.
        /// </summary>
        [Ignored]
        public bool HasNoNumbers
        {
            get
            {
                return !this.HasInventoryNumber && !this.HasSerialNumber;
            }
        }

        [Ignored]
        public string QueueItemTitle
        {
            get
            {
                return Desc;
            }
        }

        [Ignored]
        public string QueueItemType
        {
            get
            {
                return Localize.GetString("queue_list_item_inspection_object");
            }
        }

        /// <summary>
        /// The localized caption is followed by ": " and the Oid, and a null Oid leaves just the
        /// caption and separator.
        /// </summary>
        [Ignored]
        public string LabelId
        {
            get
            {
                return Localize.GetString("common_label_id") + ": " + Oid;
            }
        }

        [Ignored]
        public string LabelInventoryNumber
        {
            get
            {
                return LabelManager.Instance.GetLabel<RInspectionLabels>("ilbMainInventoryInvNumber", false) + ": " + InventarNr;
            }
        }

        [Ignored]
        public string LabelSerialNumber
        {
            get
            {
                return LabelManager.Instance.GetLabel<RInspectionLabels>("ilbMainInventorySerial", false) + ": " + SerienNr;
            }
        }

        /// <summary>
        /// Display-only opacity that is not stored in Realm. The setter raises a change
        /// notification so a bound view cell updates.
        /// </summary>
        [Ignored]
        public double ViewCellOpacity { get => viewCellOpacity; set { viewCellOpacity = value; RaisePropertyChanged("ViewCellOpacity"); } }
        #endregion Getter.

        /// <summary>
        /// For example, Oid "42" and Desc "Pump" give "id:42 | Pump".
        /// </summary>
        public override string ToString()
        {
            return "id:" + this.Oid + " | " + this.Desc;
        }

        public string GetId()
        {
            return this.Oid;
        }

        /// <summary>
        /// Raises notifications only for Desc and the two number labels, so other bound texts such
        /// as LabelId are not refreshed here.
        /// </summary>
        public void RefreshForOverview()
        {
            this.RaisePropertyChanged("Desc");
            this.RaisePropertyChanged("LabelInventoryNumber");
            this.RaisePropertyChanged("LabelSerialNumber");
        }

        /// <summary>
        /// Every instance starts fully opaque.
        /// </summary>
        private double viewCellOpacity = 1;

        /// <summary>
        /// Copies every JSON-mapped field except OpenInspectionsCount. ObjectId,
        /// DownloadDateTimeOffset and that count keep their current values on this instance.
        /// </summary>
        public void CopyValues(RInspectionObject inspectionObject)
        {
            this.IdHash = inspectionObject.IdHash;
            this.Oid = inspectionObject.Oid;
            this.Desc = inspectionObject.Desc;
            this.Comment = inspectionObject.Comment;
            this.InventarNr = inspectionObject.InventarNr;
            this.SerienNr = inspectionObject.SerienNr;
            this.Place = inspectionObject.Place;
            this.PlaceId = inspectionObject.PlaceId;
            this.Category = inspectionObject.Category;
            this.CategoryId = inspectionObject.CategoryId;
            this.PtaEffective = inspectionObject.PtaEffective;
            this.NextInspectionDate = inspectionObject.NextInspectionDate;
            this.ImageHash = inspectionObject.ImageHash;
            this.CategoryPath = inspectionObject.CategoryPath;
        }
    }
}
