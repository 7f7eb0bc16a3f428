/*
 * Stores a directive record in Realm and exchanges it as JSON, with a GUID primary key made at
 * construction. Alongside the stored fields it computes a hash of ptaEffective. That property is
 * marked Ignored, so Realm does not persist it, and it lacks JsonProperty, so the opt-in JSON
 * leaves it out. ToString returns the title for display.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Realms;
using quaveTix.UI.Helper;

namespace quaveTix.Models.RiskAssessment
{
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRiskAssessmentDirective : RealmObject
    {
        public const string TYPE_GENERATED = "generated";
        [PrimaryKey]
        [JsonProperty]
        [Preserve]
        public string objectId { get; set; }

        [JsonProperty]
        [Preserve]
        public int ghrId { get; set; }

        [JsonProperty]
        [Preserve]
        public int typeId { get; set; }

        [JsonProperty]
        [Preserve]
        public string title { get; set; }

        [JsonProperty]
        [Preserve]
        public string dataType { get; set; }

        [JsonProperty]
        [Preserve]
        public string area { get; set; }

        [JsonProperty]
        [Preserve]
        public int areaId { get; set; }

        [JsonProperty]
        [Preserve]
        public string linkType { get; set; }

        [JsonProperty]
        [Preserve]
        public bool isLink { get; set; }

        [JsonProperty]
        [Preserve]
        public string fileExtension { get; set; }

        [JsonProperty]
        [Preserve]
        public string contentMD5 { get; set; }

        [JsonProperty]
        [Preserve]
        public double fileSize { get; set; }

        [JsonProperty]
        [Preserve]
        public string ptaEffective { get; set; }

        [Preserve]
        public RRiskAssessmentDirective()
        {
            // Json.NET runs this constructor before it sets properties, so a payload that carries
            // objectId overwrites the generated value.
            this.objectId = Guid.NewGuid().ToString();
        }

        [Ignored]
        public string PtaEffectiveHashCode
        {
            get
            {
                try
                {
                    MD5 md5Hash = MD5.Create();
                    // ASCII encoding turns characters outside ASCII into '?', so texts that differ
                    // only in such characters hash the same; a null ptaEffective throws here and
                    // ends in the catch.
                    byte[] inputBytes = Encoding.ASCII.GetBytes(this.ptaEffective);
                    byte[] hash = md5Hash.ComputeHash(inputBytes);
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < hash.Length; i++)
                    {
                        // Each byte becomes two uppercase hex digits, for example 10 becomes "0A",
                        // so the 16-byte MD5 digest gives a 32-character string.
                        sb.Append(hash[i].ToString("X2"));
                    }
                    return sb.ToString();
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                }

                // Reached only after an exception, so callers get an empty string instead of an
                // error.
                return string.Empty;
            }
        }

        public override string ToString()
        {
            return this.title;
        }
    }
}
