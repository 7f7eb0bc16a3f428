using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.iOS.Models.Users
{
    /// <summary>
    /// One row of Admin_Role: a role together with one module it is allowed in. A role allowed in
    /// several modules comes as several rows with the same id; RoleManager merges them into one
    /// RUsers entry (TypeNumber 1) whose RoleModules hold the modules.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Preserve(AllMembers = true)]
    public class RRole : RealmObject
    {
        /// <summary>
        /// The modules a role can be allowed in. The numbers are stored in RUsers.RoleModules, so
        /// they must not change.
        /// </summary>
        public enum Module
        {
            None = 0,
            LegalDatabase = 1,
            RiskAssessment = 2,
            IncidentManagement = 3
        }

        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty]
        public int id { get; set; }

        [JsonProperty]
        public string title { get; set; }

        /// <summary>
        /// "legaldb", "gbu" or "accident"; other values give no module.
        /// </summary>
        [JsonProperty]
        public string allowedInModule { get; set; }
    }
}
