using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.Place
{
    /// <summary>
    /// Reply of Place_Place getConfiguration: the root places each module may use. The property
    /// names must equal the member names of PlaceManager.PlaceModule, because PlaceManager looks
    /// them up by name.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RPlaceConfiguration : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        [Preserve]
        public string objectId { get; set; }

        [JsonProperty]
        [Preserve]
        public RPlaceConfigurationItem accident_fastentry { get; set; }

        [JsonProperty]
        [Preserve]
        public RPlaceConfigurationItem accident { get; set; }

        [JsonProperty]
        [Preserve]
        public RPlaceConfigurationItem gbu { get; set; }

        [JsonProperty]
        [Preserve]
        public RPlaceConfigurationItem kvp_admin { get; set; }

        [JsonProperty]
        [Preserve]
        public RPlaceConfigurationItem kvp { get; set; }

        [JsonProperty]
        [Preserve]
        public RPlaceConfigurationItem inspection { get; set; }

        [JsonProperty]
        [Preserve]
        public RPlaceConfigurationItem measures { get; set; }

        [JsonProperty]
        [Preserve]
        public RPlaceConfigurationItem custom_gbu_workplace { get; set; }

        [JsonProperty]
        [Preserve]
        public RPlaceConfigurationItem adhoc_survey { get; set; }

        [Preserve]
        public RPlaceConfiguration()
        {
            objectId = Guid.NewGuid().ToString();
        }
    }
}
