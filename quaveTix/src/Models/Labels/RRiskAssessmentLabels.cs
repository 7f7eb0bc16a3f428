/*
 * Defines a record of 27 text properties plus a string primary key that Realm can persist and
 * Json.NET can serialize. While the object is unmanaged, each property reads and writes its
 * private backing field and raises a change notification. Once the object is managed by a Realm,
 * each property switches to Realm's GetValue and SetValue accessors. The nested helper lets Realm
 * create instances, push the unmanaged field values into storage, and read the key. Each
 * constructed instance gets a new GUID key, so values must be set on the fields before the object
 * is added if they are to be copied over.
 */
using System;
using Newtonsoft.Json;
using Realms;
using Realms.Weaving;

namespace quaveTix.Models.Labels {
    /// <summary>
    /// With OptIn, Json.NET serializes only members marked [JsonProperty]. All 28 public properties
    /// carry that mark and the private fields do not, so JSON reads and writes pass through the
    /// accessors and follow the same IsManaged switch. The Woven attribute links the class to the
    /// nested RealmHelper below.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(true, false)]
    [Woven(typeof(RealmHelper))]
    public class RRiskAssessmentLabels : RealmObject {
        /// <summary>
        /// Each backing field holds its value only while the object is unmanaged. After the object
        /// becomes managed, the getters no longer consult these fields, so what they still contain
        /// can differ from what the Realm stores. _objectId is filled by the constructor.
        /// </summary>
        private string _objectId;
        private string _gbuRiscClass;
        private string _gbuRiscClasses;
        private string _riskAssessmentImpText;
        private string _riskAssessmentExposureText;
        private string _riskAssessmentFreqText;
        private string _gbuHint2fNohl;
        private string _gbuHint3fCEF;
        private string _riskAssessmentMatrixSelect;
        private string _riskAssessmentMatrixSelectExposure;
        private string _reportMatrixTitleHazardReviews;
        private string _reportMatrixTitleHazardMaterials;
        private string _gbuReportGeneratedBySamSlogan;
        private string _gbuNoMeasuresRequired;
        private string _gbuNoMeasuresDefined;
        private string _gbuHintMeasuresFiltered;
        private string _gbuShowFileLinkPlaceholder;
        private string _hmTreeTitle;
        private string _tabGBUAssessments;
        private string _tabENVAssessments;
        private string _gbuDirLegalHazard;
        private string _customReleaseRelation_HazardReview;
        private string _customReleaseRelation_Substance;
        private string _gbuMterialIndividualFolder;
        private string _gbuAggStateSolid;
        private string _gbuAggStateLiquid;
        private string _gbuAggStateGas;
        private string _gbuSdsGridNoEntry;

        /// <summary>
        /// This is the only property marked [PrimaryKey], and the only one whose managed setter
        /// calls SetValueUnique instead of SetValue. TryGetPrimaryKeyValue reads the key through
        /// this getter.
        /// </summary>
        [PrimaryKey]
        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string objectId {
            get {
                // IsManaged is checked on every access rather than cached, so the same instance
                // returns the field value before it is added to a Realm and the stored value
                // afterwards.
                if (IsManaged) return (string)GetValue("objectId");
                else return _objectId;
            }
            // Only the unmanaged branch calls RaisePropertyChanged here. That method takes the
            // caller's member name, so the notification carries the name "objectId" without a
            // literal.
            set {
                if (!IsManaged) {
                    _objectId = value;
                    this.RaisePropertyChanged();
                } else
                    this.SetValueUnique("objectId", value);
            }
        }

        /// <summary>
        /// Every following property repeats this pattern with its own string literal. The literal
        /// passed to GetValue and SetValue must stay identical to the property name. Renaming one
        /// without the other makes the accessors address a different Realm property.
        /// </summary>
        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string gbuRiscClass {
            // The (string) cast passes a stored null through as null, so an unset label reads as
            // null in both modes.
            get => IsManaged ? (string)GetValue("gbuRiscClass") : _gbuRiscClass;
            set { if (!IsManaged) { _gbuRiscClass = value; this.RaisePropertyChanged(); } else SetValue("gbuRiscClass", value); }
        }

        /// <summary>
        /// This property has the same shape as gbuRiscClass and is stored separately, so nothing in
        /// this class keeps the two values in step.
        /// </summary>
        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string gbuRiscClasses {
            get => IsManaged ? (string)GetValue("gbuRiscClasses") : _gbuRiscClasses;
            set { if (!IsManaged) { _gbuRiscClasses = value; this.RaisePropertyChanged(); } else SetValue("gbuRiscClasses", value); }
        }
        /// <summary>
        /// This property and the two that follow share one pattern. Each can be set, read or left
        /// null on its own, and none depends on the others.
        /// </summary>
        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string riskAssessmentImpText {
            get => IsManaged ? (string)GetValue("riskAssessmentImpText") : _riskAssessmentImpText;
            set { if (!IsManaged) { _riskAssessmentImpText = value; this.RaisePropertyChanged(); } else SetValue("riskAssessmentImpText", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string riskAssessmentExposureText {
            get => IsManaged ? (string)GetValue("riskAssessmentExposureText") : _riskAssessmentExposureText;
            set { if (!IsManaged) { _riskAssessmentExposureText = value; this.RaisePropertyChanged(); } else SetValue("riskAssessmentExposureText", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string riskAssessmentFreqText {
            get => IsManaged ? (string)GetValue("riskAssessmentFreqText") : _riskAssessmentFreqText;
            set { if (!IsManaged) { _riskAssessmentFreqText = value; this.RaisePropertyChanged(); } else SetValue("riskAssessmentFreqText", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string gbuHint2fNohl {
            get => IsManaged ? (string)GetValue("gbuHint2fNohl") : _gbuHint2fNohl;
            set { if (!IsManaged) { _gbuHint2fNohl = value; this.RaisePropertyChanged(); } else SetValue("gbuHint2fNohl", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string gbuHint3fCEF {
            get => IsManaged ? (string)GetValue("gbuHint3fCEF") : _gbuHint3fCEF;
            set { if (!IsManaged) { _gbuHint3fCEF = value; this.RaisePropertyChanged(); } else SetValue("gbuHint3fCEF", value); }
        }

        /// <summary>
        /// This property and riskAssessmentMatrixSelectExposure below are independent strings.
        /// Setting one does not change the other in either mode.
        /// </summary>
        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string riskAssessmentMatrixSelect {
            get => IsManaged ? (string)GetValue("riskAssessmentMatrixSelect") : _riskAssessmentMatrixSelect;
            set { if (!IsManaged) { _riskAssessmentMatrixSelect = value; this.RaisePropertyChanged(); } else SetValue("riskAssessmentMatrixSelect", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string riskAssessmentMatrixSelectExposure {
            get => IsManaged ? (string)GetValue("riskAssessmentMatrixSelectExposure") : _riskAssessmentMatrixSelectExposure;
            set { if (!IsManaged) { _riskAssessmentMatrixSelectExposure = value; this.RaisePropertyChanged(); } else SetValue("riskAssessmentMatrixSelectExposure", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string reportMatrixTitleHazardReviews {
            get => IsManaged ? (string)GetValue("reportMatrixTitleHazardReviews") : _reportMatrixTitleHazardReviews;
            set { if (!IsManaged) { _reportMatrixTitleHazardReviews = value; this.RaisePropertyChanged(); } else SetValue("reportMatrixTitleHazardReviews", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string reportMatrixTitleHazardMaterials {
            get => IsManaged ? (string)GetValue("reportMatrixTitleHazardMaterials") : _reportMatrixTitleHazardMaterials;
            set { if (!IsManaged) { _reportMatrixTitleHazardMaterials = value; this.RaisePropertyChanged(); } else SetValue("reportMatrixTitleHazardMaterials", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string gbuReportGeneratedBySamSlogan {
            get => IsManaged ? (string)GetValue("gbuReportGeneratedBySamSlogan") : _gbuReportGeneratedBySamSlogan;
            set { if (!IsManaged) { _gbuReportGeneratedBySamSlogan = value; this.RaisePropertyChanged(); } else SetValue("gbuReportGeneratedBySamSlogan", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string gbuNoMeasuresRequired {
            get => IsManaged ? (string)GetValue("gbuNoMeasuresRequired") : _gbuNoMeasuresRequired;
            set { if (!IsManaged) { _gbuNoMeasuresRequired = value; this.RaisePropertyChanged(); } else SetValue("gbuNoMeasuresRequired", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string gbuNoMeasuresDefined {
            get => IsManaged ? (string)GetValue("gbuNoMeasuresDefined") : _gbuNoMeasuresDefined;
            set { if (!IsManaged) { _gbuNoMeasuresDefined = value; this.RaisePropertyChanged(); } else SetValue("gbuNoMeasuresDefined", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string gbuHintMeasuresFiltered {
            get => IsManaged ? (string)GetValue("gbuHintMeasuresFiltered") : _gbuHintMeasuresFiltered;
            set { if (!IsManaged) { _gbuHintMeasuresFiltered = value; this.RaisePropertyChanged(); } else SetValue("gbuHintMeasuresFiltered", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string gbuShowFileLinkPlaceholder {
            get => IsManaged ? (string)GetValue("gbuShowFileLinkPlaceholder") : _gbuShowFileLinkPlaceholder;
            set { if (!IsManaged) { _gbuShowFileLinkPlaceholder = value; this.RaisePropertyChanged(); } else SetValue("gbuShowFileLinkPlaceholder", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string hmTreeTitle {
            get => IsManaged ? (string)GetValue("hmTreeTitle") : _hmTreeTitle;
            set { if (!IsManaged) { _hmTreeTitle = value; this.RaisePropertyChanged(); } else SetValue("hmTreeTitle", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string tabGBUAssessments {
            get => IsManaged ? (string)GetValue("tabGBUAssessments") : _tabGBUAssessments;
            set { if (!IsManaged) { _tabGBUAssessments = value; this.RaisePropertyChanged(); } else SetValue("tabGBUAssessments", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string tabENVAssessments {
            get => IsManaged ? (string)GetValue("tabENVAssessments") : _tabENVAssessments;
            set { if (!IsManaged) { _tabENVAssessments = value; this.RaisePropertyChanged(); } else SetValue("tabENVAssessments", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string gbuDirLegalHazard {
            get => IsManaged ? (string)GetValue("gbuDirLegalHazard") : _gbuDirLegalHazard;
            set { if (!IsManaged) { _gbuDirLegalHazard = value; this.RaisePropertyChanged(); } else SetValue("gbuDirLegalHazard", value); }
        }

        /// <summary>
        /// The underscore in this name is part of the literal passed to GetValue and SetValue, and
        /// it is kept exactly as in the property name.
        /// </summary>
        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string customReleaseRelation_HazardReview {
            get => IsManaged ? (string)GetValue("customReleaseRelation_HazardReview") : _customReleaseRelation_HazardReview;
            set { if (!IsManaged) { _customReleaseRelation_HazardReview = value; this.RaisePropertyChanged(); } else SetValue("customReleaseRelation_HazardReview", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string customReleaseRelation_Substance {
            get => IsManaged ? (string)GetValue("customReleaseRelation_Substance") : _customReleaseRelation_Substance;
            set { if (!IsManaged) { _customReleaseRelation_Substance = value; this.RaisePropertyChanged(); } else SetValue("customReleaseRelation_Substance", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string gbuMterialIndividualFolder {
            get => IsManaged ? (string)GetValue("gbuMterialIndividualFolder") : _gbuMterialIndividualFolder;
            set { if (!IsManaged) { _gbuMterialIndividualFolder = value; this.RaisePropertyChanged(); } else SetValue("gbuMterialIndividualFolder", value); }
        }

        /// <summary>
        /// This property and the next two are three separate strings. Nothing here ties them
        /// together, so any combination of them may be null or set.
        /// </summary>
        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string gbuAggStateSolid {
            get => IsManaged ? (string)GetValue("gbuAggStateSolid") : _gbuAggStateSolid;
            set { if (!IsManaged) { _gbuAggStateSolid = value; this.RaisePropertyChanged(); } else SetValue("gbuAggStateSolid", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string gbuAggStateLiquid {
            get => IsManaged ? (string)GetValue("gbuAggStateLiquid") : _gbuAggStateLiquid;
            set { if (!IsManaged) { _gbuAggStateLiquid = value; this.RaisePropertyChanged(); } else SetValue("gbuAggStateLiquid", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string gbuAggStateGas {
            get => IsManaged ? (string)GetValue("gbuAggStateGas") : _gbuAggStateGas;
            set { if (!IsManaged) { _gbuAggStateGas = value; this.RaisePropertyChanged(); } else SetValue("gbuAggStateGas", value); }
        }

        [JsonProperty]
        [Preserve]
        [WovenProperty]
        public string gbuSdsGridNoEntry {
            get => IsManaged ? (string)GetValue("gbuSdsGridNoEntry") : _gbuSdsGridNoEntry;
            set { if (!IsManaged) { _gbuSdsGridNoEntry = value; this.RaisePropertyChanged(); } else SetValue("gbuSdsGridNoEntry", value); }
        }

        /// <summary>
        /// This constructor runs for every new instance, including those made by
        /// RealmHelper.CreateInstance. Guid.NewGuid().ToString() uses the default "D" format, which
        /// gives 36 characters: 32 hex digits in groups of 8, 4, 4, 4 and 12 joined by hyphens. For
        /// an instance Realm later binds to stored data, this GUID stays in _objectId while the
        /// getter returns the stored key.
        /// </summary>
        [Preserve]
        public RRiskAssessmentLabels() {
            // Because the object is unmanaged at this point, the assignment goes to _objectId and
            // raises PropertyChanged for objectId.
            this.objectId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// This is the helper type named by the Woven attribute on the class. Realm reaches the
        /// class through it to build instances, copy values into storage and read the primary key.
        /// </summary>
        private class RealmHelper : IRealmObjectHelper {
            /// <summary>
            /// This method returns a fresh unmanaged instance with a new GUID key. Realm is then
            /// responsible for making it managed.
            /// </summary>
            public RealmObjectBase CreateInstance() {
                return new RRiskAssessmentLabels();
            }

            /// <summary>
            /// The setters write to Realm storage only when IsManaged is true. These assignments
            /// therefore persist the backing-field values only if the instance is already managed
            /// when this runs. If skipDefaults is false, every one of the 27 labels is written,
            /// nulls included. If it is true, only non-null fields are written.
            /// </summary>
            [Preserve]
            public void CopyToRealm(RealmObjectBase instance, bool update, bool skipDefaults) {
                // The direct cast throws InvalidCastException if Realm hands in an object of
                // another type.
                var labels = (RRiskAssessmentLabels)instance;
                // Example: with skipDefaults true and _gbuRiscClass null, this line is skipped and
                // the stored value stays as it was. With skipDefaults true and _gbuRiscClass "",
                // the empty string is written because it is not null. With skipDefaults false,
                // null is written. Every line down to gbuSdsGridNoEntry follows this rule.
                if (!skipDefaults || labels._gbuRiscClass != null) labels.gbuRiscClass = labels._gbuRiscClass;
                if (!skipDefaults || labels._gbuRiscClasses != null) labels.gbuRiscClasses = labels._gbuRiscClasses;
                if (!skipDefaults || labels._riskAssessmentImpText != null) labels.riskAssessmentImpText = labels._riskAssessmentImpText;
                if (!skipDefaults || labels._riskAssessmentExposureText != null) labels.riskAssessmentExposureText = labels._riskAssessmentExposureText;
                if (!skipDefaults || labels._riskAssessmentFreqText != null) labels.riskAssessmentFreqText = labels._riskAssessmentFreqText;
                if (!skipDefaults || labels._gbuHint2fNohl != null) labels.gbuHint2fNohl = labels._gbuHint2fNohl;
                if (!skipDefaults || labels._gbuHint3fCEF != null) labels.gbuHint3fCEF = labels._gbuHint3fCEF;
                if (!skipDefaults || labels._riskAssessmentMatrixSelect != null) labels.riskAssessmentMatrixSelect = labels._riskAssessmentMatrixSelect;
                if (!skipDefaults || labels._riskAssessmentMatrixSelectExposure != null) labels.riskAssessmentMatrixSelectExposure = labels._riskAssessmentMatrixSelectExposure;
                if (!skipDefaults || labels._reportMatrixTitleHazardReviews != null) labels.reportMatrixTitleHazardReviews = labels._reportMatrixTitleHazardReviews;
                if (!skipDefaults || labels._reportMatrixTitleHazardMaterials != null) labels.reportMatrixTitleHazardMaterials = labels._reportMatrixTitleHazardMaterials;
                if (!skipDefaults || labels._gbuReportGeneratedBySamSlogan != null) labels.gbuReportGeneratedBySamSlogan = labels._gbuReportGeneratedBySamSlogan;
                if (!skipDefaults || labels._gbuNoMeasuresRequired != null) labels.gbuNoMeasuresRequired = labels._gbuNoMeasuresRequired;
                if (!skipDefaults || labels._gbuNoMeasuresDefined != null) labels.gbuNoMeasuresDefined = labels._gbuNoMeasuresDefined;
                if (!skipDefaults || labels._gbuHintMeasuresFiltered != null) labels.gbuHintMeasuresFiltered = labels._gbuHintMeasuresFiltered;
                if (!skipDefaults || labels._gbuShowFileLinkPlaceholder != null) labels.gbuShowFileLinkPlaceholder = labels._gbuShowFileLinkPlaceholder;
                if (!skipDefaults || labels._hmTreeTitle != null) labels.hmTreeTitle = labels._hmTreeTitle;
                if (!skipDefaults || labels._tabGBUAssessments != null) labels.tabGBUAssessments = labels._tabGBUAssessments;
                if (!skipDefaults || labels._tabENVAssessments != null) labels.tabENVAssessments = labels._tabENVAssessments;
                if (!skipDefaults || labels._gbuDirLegalHazard != null) labels.gbuDirLegalHazard = labels._gbuDirLegalHazard;
                if (!skipDefaults || labels._customReleaseRelation_HazardReview != null) labels.customReleaseRelation_HazardReview = labels._customReleaseRelation_HazardReview;
                if (!skipDefaults || labels._customReleaseRelation_Substance != null) labels.customReleaseRelation_Substance = labels._customReleaseRelation_Substance;
                if (!skipDefaults || labels._gbuMterialIndividualFolder != null) labels.gbuMterialIndividualFolder = labels._gbuMterialIndividualFolder;
                if (!skipDefaults || labels._gbuAggStateSolid != null) labels.gbuAggStateSolid = labels._gbuAggStateSolid;
                if (!skipDefaults || labels._gbuAggStateLiquid != null) labels.gbuAggStateLiquid = labels._gbuAggStateLiquid;
                if (!skipDefaults || labels._gbuAggStateGas != null) labels.gbuAggStateGas = labels._gbuAggStateGas;
                // The order of these writes does not matter, since each one touches a single
                // independent property.
                if (!skipDefaults || labels._gbuSdsGridNoEntry != null) labels.gbuSdsGridNoEntry = labels._gbuSdsGridNoEntry;
            }

            /// <summary>
            /// This method returns true on every call, so an instance of this class always reports
            /// a key. The value is read through the objectId getter: from _objectId while
            /// unmanaged, from storage once managed.
            /// </summary>
            [Preserve]
            public bool TryGetPrimaryKeyValue(RealmObject instance, out object value) {
                var labels = (RRiskAssessmentLabels)instance;
                value = labels.objectId;
                return true;
            }

            /// <summary>
            /// This parameterless constructor carries [Preserve] so that a linker keeps it even
            /// though this file never calls it.
            /// </summary>
            [Preserve]
            public RealmHelper() {
            }
        }
    }
}
