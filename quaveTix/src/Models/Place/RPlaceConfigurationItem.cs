using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.Place
{
    /// <summary>
    /// The root place ids (RPlace.pId as numbers) of one module. The single id 1 stands for the
    /// whole place tree.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RPlaceConfigurationItem : RealmObject
    {
        [PrimaryKey]
        [JsonProperty]
        [Preserve]
        public string objectId { get; set; }

        [JsonProperty]
        [Preserve]
        public IList<int> id { get; }

        [Preserve]
        public RPlaceConfigurationItem()
        {
            objectId = Guid.NewGuid().ToString();
        }
    }
}
