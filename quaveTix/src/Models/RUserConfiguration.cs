using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models
{
    /// <summary>
    /// Reply of Admin_Organisation getAllowedOrgs: the person-selection settings of the signed-in
    /// account and the organisation nodes it may pick people from. UserManager turns the settings
    /// into RUserConfigurationFilter rows.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RUserConfiguration : RealmObject
    {
        [PrimaryKey, JsonProperty]
        public string objectId { get; set; }

        /// <summary>
        /// Null when the reply has no configuration; the default filters are used then.
        /// </summary>
        [JsonProperty]
        public RUserConfigurationSettings configuration { get; set; }

        /// <summary>
        /// The allowed organisation nodes. Empty means a restricted search finds nobody.
        /// </summary>
        [JsonProperty]
        public IList<RUserConfigurationNode> nodeTree { get; }

        public RUserConfiguration()
        {
            objectId = Guid.NewGuid().ToString();
        }
    }
}
