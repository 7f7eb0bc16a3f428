/*
 * Realm models that group places by module. RPlacesPerModule holds two lists of per-module
 * entries, one for root places and one for places. Each RPlacesPerModuleItem pairs a module number
 * with its Core.RPlace list, and only JsonProperty members take part in JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.Place
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RPlacesPerModule : RealmObject
    {
        #region Properties

        [JsonProperty]
        [PrimaryKey]
        [Preserve]
        public string objectId { get; set; }

        /// <summary>
        /// Realm list properties are get-only, so contents change by adding to or removing from
        /// this list rather than by assigning a new one.
        /// </summary>
        [JsonProperty]
        [Preserve]
        public IList<RPlacesPerModuleItem> rootPlaces { get; }

        [JsonProperty]
        [Preserve]
        public IList<RPlacesPerModuleItem> places { get; }

        #endregion

        #region Inits

        [Preserve]
        public RPlacesPerModule()
        {
            objectId = Guid.NewGuid().ToString();
        }

        #endregion
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class RPlacesPerModuleItem : RealmObject
    {
        #region Properties

        [JsonProperty]
        [PrimaryKey]
        [Preserve]
        public string objectId { get; set; }

        [JsonProperty]
        [Preserve]
        public int module { get; set; }

        [JsonProperty]
        [Preserve]
        public IList<Core.RPlace> modulePlaces { get; }

        #endregion

        #region Inits

        [Preserve]
        public RPlacesPerModuleItem()
        {
            // Like the parent, each item gets its own Guid key, so identical module numbers still
            // form distinct rows.
            objectId = Guid.NewGuid().ToString();
        }

        #endregion
    }
}
