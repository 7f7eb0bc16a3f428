/*
 * Gathers the label sets of every app area into one Realm-stored record, with each area, from
 * admin to visitor, held in its own label object. With opt-in serialization, each JsonProperty
 * member maps to a JSON key of the same name. One nested JSON document can therefore fill the
 * whole tree, with the inspection key, for example, filling an RInspectionLabels.
 */
using Newtonsoft.Json;
using System;
using Realms;

#pragma warning disable CS1591

namespace quaveTix.Models.Labels
{
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RLabels : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        [Preserve]
        public string objectId { get; set; }

        [JsonProperty]
        [Preserve]
        public RAdminLabels admin { get; set; }

        [JsonProperty]
        [Preserve]
        public RCertificateLabels certificate { get; set; }

        [JsonProperty]
        [Preserve]
        public RCommonLabels common { get; set; }

        [JsonProperty]
        [Preserve]
        public REditorLabels editor { get; set; }

        [JsonProperty]
        [Preserve]
        public RGatekeeperLabels gatekeeper { get; set; }

        [JsonProperty]
        [Preserve]
        public RIncidentLabels incident { get; set; }

        [JsonProperty]
        [Preserve]
        public RInspectionLabels inspection { get; set; }

        [JsonProperty]
        [Preserve]
        public RLoginLabels login { get; set; }

        [JsonProperty]
        [Preserve]
        public RRiskAssessmentLabels riskAssessment { get; set; }

        [JsonProperty]
        [Preserve]
        public RSuggestionLabels suggestion { get; set; }

        [JsonProperty]
        [Preserve]
        public RSurveyLabels survey { get; set; }

        [JsonProperty]
        [Preserve]
        public RUserLabels user { get; set; }

        [JsonProperty]
        [Preserve]
        public RVisitorLabels visitor { get; set; }

        [Preserve]
        public RLabels()
        {
            // A new GUID keeps each record's primary key distinct before anything is read into it.
            // The area label objects stay null until they are set or filled from JSON.
            objectId = Guid.NewGuid().ToString();
        }
    }
}
