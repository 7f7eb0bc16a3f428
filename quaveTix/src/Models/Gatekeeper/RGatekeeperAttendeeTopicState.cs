/*
 * Stores one attendee's state for a topic as a Realm object that Json.NET serializes opt-in, and
 * exposes two unstored display strings built from its raw date text. Both getters parse with
 * DateTime.Parse, which uses the current culture, format the result through Helper.DateFormatter,
 * and fall back to an empty string.
 */
using Newtonsoft.Json;
using Realms;
using quaveTix.UI.Helper;
using System;

namespace quaveTix.Models.Gatekeeper
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RGatekeeperAttendeeTopicState : RealmObject
    {
        [PrimaryKey]
        [JsonProperty] public string objectId { get; set; }
        [JsonProperty] public int utId { get; set; }
        [JsonProperty] public int utTid { get; set; }
        [JsonProperty] public string utTitle { get; set; }
        [JsonProperty] public string utStatus { get; set; }
        [JsonProperty] public string utLast { get; set; }
        [JsonProperty] public int utAssignProfileId { get; set; }
        [JsonProperty] public string utProfile { get; set; }
        [JsonProperty] public string utValidFrom { get; set; }
        [JsonProperty] public string utValidTo { get; set; }
        [JsonProperty] public string utCertNr { get; set; }

        /// <summary>
        /// [Ignored] keeps Realm from storing this derived value, so it is recomputed on every
        /// read.
        /// </summary>
        [Ignored]
        public string DateValidTo
        {
            get
            {
                string formattedDate = string.Empty;
                // Null, empty or whitespace input skips parsing and returns the empty string.
                if (!string.IsNullOrWhiteSpace(utValidTo))
                {
                    try
                    {
                        DateTime date = DateTime.Parse(utValidTo);
                        formattedDate = Helper.DateFormatter.Format(date);
                    }
                    catch (Exception ex)
                    {
                        // A parse or format failure is logged and swallowed, so callers get an
                        // empty string instead of an exception.
                        Logger.WriteLine(ex.Message);
                    }
                }

                return formattedDate;
            }
        }

        [Ignored]
        public string DateLastConducted
        {
            get
            {
                string formattedDate = string.Empty;
                if (!string.IsNullOrWhiteSpace(utLast))
                {
                    try
                    {
                        DateTime date = DateTime.Parse(utLast);
                        formattedDate = Helper.DateFormatter.Format(date);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLine(ex.Message);
                    }
                }
                return formattedDate;
            }
        }

        /// <summary>
        /// The constructor sets a new GUID key; Json.NET deserialization overwrites it when the
        /// payload carries objectId.
        /// </summary>
        public RGatekeeperAttendeeTopicState() => objectId = Guid.NewGuid().ToString();
    }
}
