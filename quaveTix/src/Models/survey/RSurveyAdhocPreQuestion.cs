using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Models.survey
{
    /// <summary>
    /// A question asked before an ad hoc survey starts: -1 place, -2 organisation, -3 date. The
    /// pick is stored as the response of its first answer.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Realms.Preserve(AllMembers = true)]
    public class RSurveyAdhocPreQuestion : Realms.RealmObject
    {
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty]
        public int id { get; set; }

        [JsonProperty]
        public IList<RSurveyAnswer> answers { get; }
    }
}
