using Newtonsoft.Json;

namespace quaveTix.Models.Voting
{
    /// <summary>
    /// Reply of the voting registration (app2/vote/client/register): {success, error, errorMsg};
    /// errorMsg carries a code such as "voteNotExist".
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class VotingResponseRoot
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("error")]
        public bool Error { get; set; }

        [JsonProperty("errorMsg")]
        public string ErrorMsg { get; set; }
    }
}
