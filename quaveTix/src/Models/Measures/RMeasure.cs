/*
 * Stores one measure as a Realm object keyed by objectId, with most fields kept as strings; the
 * [Ignored] properties are computed on read for display and are never persisted by Realm.
 */
using System;
using System.Collections.Generic;
using Realms;

namespace quaveTix.Models.Measures{
    public class RMeasure:RealmObject{
        /// <summary>
        /// Evaluates to "RMeasure" when the type is initialized, so it follows any rename of the
        /// class.
        /// </summary>
        public static string CLASS_NAME = typeof(RMeasure).Name;

        /// <summary>
        /// Realm keys RMeasure objects by objectId, so each stored measure needs a distinct value.
        /// </summary>
        [PrimaryKey]
        public string objectId { get; set; }

        public int id { get; set; }
        public int gmId { get; set; }
        public string gmTitle { get; set; }
        public string gmHash { get; set; }
        public string gmArea { get; set; }
        public int gmAreaId { get; set; }
        public int gmPlaceId { get; set; }
        public string gmPlaceName { get; set; }
        public string gmDesc { get; set; }
        public string gmType { get; set; }
        public string gmDateTarget { get; set; }
        public string gmDateComplete { get; set; }
        public string gmDateReview { get; set; }
        public string gmIsComplete { get; set; }
        public string gmIsAlreadyImplemented { get; set; }
        public string gmProgress { get; set; }
        public string gmRatingLikelihoodNo { get; set; }
        public string gmRatingExposureNo { get; set; }
        public string gmRatingImpactNo { get; set; }
        public string gmRatingColor { get; set; }
        public string gmRatingText { get; set; }
        public string gmReviewRequired { get; set; }
        public string gmUserResponsibleName { get; set; }
        public string gmStatus { get; set; }
        public int gmOverdue { get; set; }
        public string ptaEffective { get; set; }
        [Ignored]
        public string QueueItemTitle { get{
                return gmTitle;
            }}
        // Context Menu Items
        [Ignored]
        public IList<KeyValuePair<string, bool>> ContextActions { get; set; }

        [Ignored]
        public string LocalizedDate{ get{
                // Falls back to "#" when gmDateTarget is null or not parseable, since every
                // exception is swallowed below.
                var localizedDate="#";
                try{
                    // DateTime.Parse uses the current culture, so the same stored string may parse
                    // differently depending on the device locale.
                    localizedDate=Helper.DateFormatter.Format(DateTime.Parse(gmDateTarget));
                }catch(Exception){
                    
                }
                return localizedDate;
            }}

    }
}
