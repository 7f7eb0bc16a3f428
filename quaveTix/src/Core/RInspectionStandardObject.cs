using Newtonsoft.Json;
using Realms;
using System;

namespace quaveTix.Core
{
    /// <summary>
    /// OptIn makes Json.NET read and write only members marked JsonProperty, so ObjectId and
    /// ParsedNextInspectionDate never appear in the JSON, and every deserialized object gets a
    /// fresh GUID as ObjectId.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RInspectionStandardObject : RealmObject
    {
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("idHash")]
        public string IdHash { get; set; }
        [JsonProperty("oid")]
        public string Oid { get; set; }
        [JsonProperty("desc")]
        public string Desc { get; set; }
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
        /// Turns the yyyy-MM-dd text of NextInspectionDate into a DateTime for sorting or
        /// comparing; it never returns an error to the caller.
        /// </summary>
        public DateTime ParsedNextInspectionDate
        {
            get
            {
                // Null or empty text skips parsing; if parsing throws, the message is logged and
                // the code falls through to the same fallback, so both "" and "not-a-date" yield
                // 1970-01-01.
                if (!string.IsNullOrEmpty(this.NextInspectionDate))
                {
                    try
                    {
                        return quaveTix.Helper.DateFormatter.ParseStringToDateTime(this.NextInspectionDate, "yyyy-MM-dd");
                    }
                    catch(Exception ex)
                    {
                        quaveTix.UI.Helper.Logger.WriteLine(ex.Message);
                    }
                }
                return quaveTix.Helper.DateFormatter.ParseStringToDateTime("1970-01-01", "yyyy-MM-dd");
            }
        }
        /// <summary>
        /// Text for display or debugging, e.g. Oid "42" and Desc "Pump" give "id:42 | Pump".
        /// </summary>
        public override string ToString()
        {
            return "id:" + this.Oid + " | " + Desc;
        }
    }
}
