using System;
using Newtonsoft.Json;
using Realms;

namespace quaveTix.Core
{
    /// <summary>
    /// The signed-in account. Only one row is kept: LoginResponse writes it at login, and logout
    /// wipes it. Token is the session sent as SAM-TOKEN-USER, Url the server address (scheme and
    /// host) that every later request goes to.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RUser : RealmObject
    {
        [PrimaryKey]
        public string ObjectId { get; set; } = Guid.NewGuid().ToString();

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("loginName")]
        public string LoginName { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        /// <summary>
        /// Taken from the address the login reply came from, not from the reply itself.
        /// </summary>
        public string Url { get; set; }

        [JsonProperty("ptaEffective")]
        public string PtaEffective { get; set; }

        /// <summary>
        /// Compared as exact text, e.g. "admin" or "all" may create a safety pass for others.
        /// </summary>
        [JsonProperty("role")]
        public string Role { get; set; }

        /// <summary>
        /// True when the server asks for a new password before the app may be used.
        /// </summary>
        [JsonProperty("changePassword")]
        public bool ChangePassword { get; set; }

        /// <summary>
        /// "admin" selects the admin password policy; any other value the user policy.
        /// </summary>
        [JsonProperty("passwordPolicyGroup")]
        public string PasswordPolicyGroup { get; set; }
    }
}
