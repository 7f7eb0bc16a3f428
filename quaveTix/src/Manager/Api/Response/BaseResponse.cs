using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Realms;
using quaveTix.Core;
using quaveTix.Manager.Api.Response.DownloadStrategy;
using quaveTix.Models.Measures;
using quaveTix.Models.survey;

namespace quaveTix.Manager.Api.Response
{
    /// <summary>
    /// The reply to a download: {"success": true, "msg": "", "data": [..] or {..}}. It picks the
    /// strategy that stores the data as records of T: a type with a strategy of its own gets that
    /// one, any other type the common list strategy when data is an array and the common object
    /// strategy when it is an object.
    /// </summary>
    public class BaseResponse<T> : ResponseEnvelope where T : RealmObject
    {
        private static readonly Dictionary<Type, Func<ResponseStrategy>> Strategies = new Dictionary<Type, Func<ResponseStrategy>>
        {
            { typeof(RBeacon), () => new BeaconResponseStrategy() },
            { typeof(RDashboard), () => new DashboardResponseStrategy() },
            { typeof(RMobileRelation), () => new MobileRelationObjectResponseStrategy() },
            { typeof(RMeasureDetail), () => new MeasureArrayResponseStrategy() },
            { typeof(RSurveyAdhocRoot), () => new SurveyAdhocRootResponseStrategy() },
        };

        private bool shouldSaveSamIds;
        private bool shouldOverrideEntries;

        /// <summary>
        /// Built on first read, with the settings made before.
        /// </summary>
        [JsonIgnore]
        public ResponseStrategy RealmHandleStrategy => BuildStrategy(() =>
        {
            var strategy = Strategies.TryGetValue(typeof(T), out var create)
                ? create()
                : Data is JArray
                    ? new CommonResponseArrayStrategy<T>()
                    : (ResponseStrategy)new CommonResponseObjectStrategy<T>();
            strategy.ShouldSaveSamIds = shouldSaveSamIds;
            strategy.ShouldOverrideEntries = shouldOverrideEntries;
            return strategy;
        });

        public BaseResponse<T> SetShouldRemoveEntriesBeforeWrite(bool remove)
        {
            removeEntriesBeforeWrite = remove;
            return this;
        }

        public BaseResponse<T> SetShouldRemoveSingleObjectBeforeWrite(string objectId)
        {
            singleObjectIdToDelete = objectId;
            return this;
        }

        public BaseResponse<T> SetShouldSaveSamIds(bool save)
        {
            shouldSaveSamIds = save;
            return this;
        }

        public BaseResponse<T> SetShouldOverrideEntries(bool shouldOverride)
        {
            shouldOverrideEntries = shouldOverride;
            return this;
        }
    }
}
