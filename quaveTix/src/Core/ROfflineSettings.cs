/*
 * Realm record of offline switches: whether the inspection logbook and risk assessment are
 * enabled, both off by default, and the place ids that risk assessment covers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Realms;
using quaveTix.Helper;
using System;
using System.Collections;
using System.Collections.Generic;

namespace quaveTix.Core
{
    public class ROfflineSettings : RealmObject
    {
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();
        public bool IsInspectionLogbookEnabled { get; set; } = false;
        public bool IsRiskAssessmentEnabled { get; set; } = false;
        /// <summary>
        /// Getter-only list that Realm creates and manages; ids are added to or removed from it
        /// inside a write transaction rather than by assigning a new list.
        /// </summary>
        public IList<string> RiskAssessmentPlaceIds { get; }
    }
}
