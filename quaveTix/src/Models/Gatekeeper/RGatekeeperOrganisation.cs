/*
 * Describes a gatekeeper organisation as an opt-in Json.NET Realm object and derives display text
 * from it: Path trims the organisation's own name off its path, LabelID builds a localized label,
 * and ToString returns the name.
 */
using Newtonsoft.Json;
using LocalizationPortableLib;
using Realms;
using quaveTix.UI.Helper;
using System;

namespace quaveTix.Models.Gatekeeper
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RGatekeeperOrganisation : RealmObject
    {
        [PrimaryKey]
        [JsonProperty] public string ObjectId { get; set; }
        [JsonProperty] public int id { get; set; }
        [JsonProperty] public int oId { get; set; }
        [JsonProperty] public string oName { get; set; }
        [JsonProperty] public string oType { get; set; }
        [JsonProperty] public string oPath { get; set; }
        [JsonProperty] public string displayText { get; set; }

        [Ignored]
        public string Path
        {
            get
            {
                var path = oPath ?? string.Empty;
                try
                {
                    // Example: oPath "A/B/C" with oName "C" gives idx 4 and returns "A/B",
                    // dropping the separator before the name; a name found at index 0 leaves the
                    // path unchanged.
                    if (path.Contains(oName))
                    {
                        int idx = path.LastIndexOf(oName);
                        if (idx - 1 > -1)
                        {
                            path = path.Substring(0, idx - 1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A null oName makes Contains throw; the exception is logged and the untrimmed
                    // path is returned.
                    Logger.WriteLine(ex.Message);
                }
                return path;
            }
        }

        public string LabelID => $"{Localize.GetString("common_label_id")}:";

        public override string ToString()
        {
            return oName;
        }

        public RGatekeeperOrganisation() => ObjectId = Guid.NewGuid().ToString();
    }
}
