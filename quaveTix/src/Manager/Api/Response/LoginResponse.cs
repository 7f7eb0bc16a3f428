using System;
using System.Linq;
using Newtonsoft.Json;
using quaveTix.Core;
using quaveTix.UI.Helper;

namespace quaveTix.Manager.Api.Response
{
    /// <summary>
    /// The 2xx reply to Login_Login: {"success": true, "msg": "", "data": {"id", "loginName",
    /// "firstName", "lastName", "token", "ptaEffective", "role", "changePassword",
    /// "passwordPolicyGroup"}}. A refused login comes as a non-2xx reply and is read as a
    /// SamResponse instead.
    /// </summary>
    public class LoginResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("msg")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public LoginData Data { get; set; }

        /// <summary>
        /// Stores the signed-in user as the one RUser row; serverUri (scheme and host of the
        /// reply) becomes its Url. A new login of the same user keeps the row's ObjectId.
        /// </summary>
        /// <returns>false when the reply holds no user token or the user could not be stored</returns>
        public bool HandleLogin(Uri serverUri)
        {
            if (!Success || serverUri == null || string.IsNullOrWhiteSpace(Data?.Token))
            {
                Logger.WriteLine($"Login reply without user: {Message}");
                return false;
            }

            try
            {
                var realm = DBManager.GetInstance();
                if (realm == null)
                {
                    return false;
                }

                realm.Write(() =>
                {
                    var objectId = realm.All<RUser>().ToList()
                        .FirstOrDefault(u => u.LoginName == Data.LoginName)?.ObjectId;
                    realm.RemoveAll<RUser>();
                    realm.Add(new RUser
                    {
                        ObjectId = objectId ?? Guid.NewGuid().ToString(),
                        Id = Data.Id,
                        LoginName = Data.LoginName,
                        FirstName = Data.FirstName,
                        LastName = Data.LastName,
                        Token = Data.Token,
                        Url = serverUri.ToString(),
                        PtaEffective = Data.PtaEffective,
                        Role = Data.Role,
                        ChangePassword = Data.ChangePassword,
                        PasswordPolicyGroup = Data.PasswordPolicyGroup,
                    });
                });
                return true;
            }
            catch (Exception e)
            {
                Logger.WriteLine($"Could not store user {e}");
                return false;
            }
        }

        public class LoginData
        {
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

            [JsonProperty("ptaEffective")]
            public string PtaEffective { get; set; }

            [JsonProperty("role")]
            public string Role { get; set; }

            [JsonProperty("changePassword")]
            public bool ChangePassword { get; set; }

            [JsonProperty("passwordPolicyGroup")]
            public string PasswordPolicyGroup { get; set; }
        }
    }
}
