using System;
using System.Collections.Generic;
using System.Globalization;
using LocalizationPortableLib;
using Newtonsoft.Json;
using Realms;
using quaveTix.Helper;

namespace quaveTix.Models.survey
{
    /// <summary>
    /// An ad hoc survey the user may start any time (Survey_Adhoc getAll). Starting it creates an
    /// RSurveyAdhocCreated on the server. The display members feed AdhocOverviewTemplate.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Realms.Preserve(AllMembers = true)]
    public class RSurveyAdhocRoot : Realms.RealmObject
    {
        /// <summary>
        /// The type of a survey created from an ad hoc survey (RSurveyAdhocCreated.type,
        /// RSurveyDetailRoot.type).
        /// </summary>
        public const string TYPE_ADHOC_EXECUTED = "adhocExecuted";

        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty]
        public int id { get; set; }

        [JsonProperty]
        public string name { get; set; }

        [JsonProperty]
        public bool anonymous { get; set; }

        /// <summary>
        /// "yyyy-MM-dd HH:mm:ss", as start and end of RSurveyAssignment.
        /// </summary>
        [JsonProperty]
        public string start { get; set; }

        [JsonProperty]
        public string end { get; set; }

        /// <summary>
        /// Whether the place, organisation and date are asked before the survey starts.
        /// </summary>
        [JsonProperty]
        public bool promtPlace { get; set; }

        [JsonProperty]
        public bool promtOrganisation { get; set; }

        [JsonProperty]
        public bool promtDate { get; set; }

        /// <summary>
        /// Whether the picked place decides the first page, through placePacketRelation.
        /// </summary>
        [JsonProperty]
        public bool usePlacePacketRelation { get; set; }

        /// <summary>
        /// Whether only the places ("plcPlace") or organisations ("usrOrganisation") of
        /// suagRelations may be picked.
        /// </summary>
        [JsonProperty]
        public bool useSuagPlaceRelation { get; set; }

        [JsonProperty]
        public bool useSuagOrgRelation { get; set; }

        /// <summary>
        /// Place (sourceAreaId) to packet tree node (targetAreaId).
        /// </summary>
        [JsonProperty]
        public IList<RSurveyAdhocRelation> placePacketRelation { get; }

        /// <summary>
        /// This survey (sourceAreaId = id) to the places and organisations it may run for; looked
        /// up by SurveyAdhocManager.GetSurveyAdhocRelationsById.
        /// </summary>
        [JsonProperty]
        public IList<RSurveyAdhocRelation> suagRelations { get; }

        /// <summary>
        /// "open" or "started", set by the overview page; not stored.
        /// </summary>
        [Ignored]
        public string StatusValue { get; set; }

        [Ignored]
        public string LabelIsAnonymousSurvey => Localize.GetString("survey_overview_label_anonymous");

        [Ignored]
        public string StartDateLabel => Localize.GetString("instrution_overview_page_item_lbl_start");

        [Ignored]
        public string EndDateLabel => Localize.GetString("instrution_overview_page_item_lbl_end");

        [Ignored]
        public string LocalizedStartDate => LocalizeDate(start);

        [Ignored]
        public string LocalizedEndDate => LocalizeDate(end);

        /// <summary>
        /// The date in the user's format; an unreadable date is shown as it is.
        /// </summary>
        private static string LocalizeDate(string date)
        {
            if (string.IsNullOrWhiteSpace(date))
            {
                return string.Empty;
            }

            return DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
                ? DateFormatter.Format(parsed)
                : date;
        }
    }
}
