/*
 * Keeps the password policy minimums fetched from the server, checks candidate passwords against
 * them, scores password strength, and sends password change and reset requests. LoadSettings wipes
 * every password table in Realm and downloads new settings. When rows arrive, UpdatePolicies
 * copies the admin or user policy into the five min fields, and CheckPolicies reads those fields.
 * Until a load succeeds those fields are zero, so CheckPolicies passes every password; after a
 * later failed load they keep their previous values. Callers share one lazily created instance
 * through Instance.
 */
using Realms;
using quaveTix.Core;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models.Password;
using quaveTix.UI.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LocalizationPortableLib;

namespace quaveTix.Manager.data {
    public class PasswordManager : RealmDataManager {
        #region Members

        private const string API_IDENTIFIER = "Login_Password";
        private const string API_IDENTIFIER_RESET = "Login_PasswordResetController";
        private const string REQUEST_CHANGE_PASSWORD = "changePassword";
        private const string REQUEST_GET_POLICIES_AND_CONDITIONS = "getPoliciesAndConditions";
        private const string REQUEST_RESET = "reset";
        private const string PARAMETER_RESET_USER_AUTH = "usrAuth";

        private static readonly object SyncRoot = new object();
        private static volatile PasswordManager _instance;

        /// <summary>
        /// Policy minimums set only by UpdatePolicies and read by CheckPolicies; they stay zero
        /// until a policy row has been loaded.
        /// </summary>
        private int minLength;
        private int minLowerCase;
        private int minUpperCase;
        private int minNumber;
        private int minSpecial;

        /// <summary>
        /// Outcome of CheckPolicies: both dictionaries are keyed by the regex pattern of each
        /// character class and hold the required minimum and the count found, next to the length
        /// pair and the overall verdict.
        /// </summary>
        public class PolicyResult
        {
            public readonly Dictionary<string, int> VariationConditions;
            public readonly Dictionary<string, int> VariationResults;

            public int LengthCondition;
            public int LengthResult;
            public bool IsValid;

            public PolicyResult()
            {
                VariationConditions = new Dictionary<string, int>();
                VariationResults = new Dictionary<string, int>();
            }

        }

        /// <summary>
        /// Character classes tested by CheckPolicies and CalculateStrength. CheckPolicies maps each
        /// pattern to its minimum by comparing it with the constants below, so a new class needs
        /// both an entry here and a case there.
        /// </summary>
        private static readonly string[] PasswordVariations =
        {
            PASSWORD_VARIATION_NUMBERS,
            PASSWORD_VARIATION_LOWER_CASE_CHARACTERS,
            PASSWORD_VARIATION_UPPER_CASE_CHARACTERS,
            PASSWORD_VARIATION_SPECIAL_CHARACTERS
        };

        /// <summary>
        /// \W counts any non-word character, spaces included, while [a-z] and [A-Z] count only
        /// ASCII letters, so an accented letter counts as neither case nor special.
        /// </summary>
        public const string PASSWORD_VARIATION_NUMBERS = @"\d";
        public const string PASSWORD_VARIATION_LOWER_CASE_CHARACTERS = @"[a-z]";
        public const string PASSWORD_VARIATION_UPPER_CASE_CHARACTERS = @"[A-Z]";
        public const string PASSWORD_VARIATION_SPECIAL_CHARACTERS = @"\W";

        #endregion

        #region Functions

        #region Constructor

        private PasswordManager() {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Double-checked lock: the outer test skips locking once the instance exists, and the
        /// inner one stops two threads that both saw null from each building an instance.
        /// </summary>
        public static PasswordManager Instance
        {
            get {
                if (_instance == null) {
                    lock (SyncRoot) {
                        if (_instance == null) {
                            _instance = new PasswordManager();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// The tables are cleared before the permission check, so they are emptied even when
        /// downloading is not permitted and the method returns failure with no message.
        /// </summary>
        public async Task<SamResponse> LoadSettings() {
            var samResponse = new SamResponse {
                Success = false
            };

            this.ClearDatabaseEntries();

            if (await this.IsDownloadPermitted()) {
                try {
                    var parameters = new List<KeyValuePair<string, string>> {
                        new KeyValuePair<string, string>("action", REQUEST_GET_POLICIES_AND_CONDITIONS)
                    };

                    samResponse = await RequestFactory.Create(RequestType.Default)
                                                      .Download<RPasswordSettings>(API_IDENTIFIER, parameters);
                    // The policy is applied only when the download reports success and at least
                    // one settings row is stored; otherwise the min fields keep what they held.
                    if (samResponse.Success && DBManager.GetInstance().All<RPasswordSettings>().Any()) {
                        this.UpdatePolicies();
                    }
                }
                catch (Exception e) {
                    samResponse.Success = false;
                    samResponse.Message = e.Message;
                    Logger.WriteLine(e.Message);
                }
            }

            return samResponse;
        }

        /// <summary>
        /// Returns the server's label when a reply row exists, or a localized failure text when
        /// none does; on a confirmed change the token from the reply is handed to UserManager.
        /// </summary>
        public async Task<SamResponse> Upload(string oldPassword, string newPassword, string confirmPassword) {
            var samResponse = new SamResponse {Message = Localize.GetString("upload_no_success"), Success = false};

            if (await this.IsDownloadPermitted()) {
                try {
                    var db = DBManager.GetInstance();
                    // Removes any reply left by an earlier call, so the row read after the
                    // download belongs to this request.
                    using (var transaction = db.BeginWrite()) {
                        db.RemoveAll<RPasswordResponse>();
                        transaction.Commit();
                    }

                    var parameters = new List<KeyValuePair<string, string>> {
                        new KeyValuePair<string, string>("action", REQUEST_CHANGE_PASSWORD),
                        new KeyValuePair<string, string>("passwdold", oldPassword),
                        new KeyValuePair<string, string>("passwdnew", newPassword),
                        new KeyValuePair<string, string>("passwdnew1", confirmPassword)
                    };
                    
                    samResponse = await RequestFactory.Create(RequestType.Default)
                                                      .Download<RPasswordResponse>(API_IDENTIFIER, parameters);
                    if (samResponse.Success) {
                        db = DBManager.GetInstance();
                        // The reply is read back from Realm, not from samResponse, so a successful
                        // request that stored no row still counts as failure.
                        var response = db.All<RPasswordResponse>().FirstOrDefault();
                        if (response == null) {
                            samResponse.Success = false;
                            samResponse.Message = Localize.GetString("upload_no_success");
                            return samResponse;
                        }

                        // Only the value "changed" means success; any other value fails but still
                        // passes the server's label on as the message.
                        samResponse.Success = response.val == "changed";
                        samResponse.Message = response.label;
                        if (samResponse.Success) {
                            new UserManager().UpdateUserToken(response.token);
                        }
                    }
                }
                catch (Exception e) {
                    samResponse.Success = false;
                    samResponse.Message = e.Message;
                    Logger.WriteLine(e.Message);
                }
            }

            return samResponse;
        }

        /// <summary>
        /// Sends the reset to the given url instead of the default endpoint; unlike LoadSettings
        /// and Upload it does not check IsDownloadPermitted, and the result comes straight from the
        /// upload call.
        /// </summary>
        public async Task<SamResponse> Reset(string url, string userAuth) {
            var samResponse = new SamResponse {Success = false};

            try {
                var parameters = new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("action", REQUEST_RESET),
                    new KeyValuePair<string, string>(PARAMETER_RESET_USER_AUTH, userAuth)
                };

                samResponse = await RequestFactory.Create(RequestType.Default)
                                                  .SetCustomUrl(url)
                                                  .Upload(API_IDENTIFIER_RESET, parameters);
            }
            catch (Exception e) {
                samResponse.Success = false;
                samResponse.Message = e.Message;
                Logger.WriteLine(e.Message);
            }

            return samResponse;
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Empties all six password tables in one write transaction, so nothing from an earlier
        /// load remains when new settings are read.
        /// </summary>
        private void ClearDatabaseEntries()
        {
            var realm = DBManager.GetInstance();
            realm.Write(() => {
                realm.RemoveAll<RPasswordConditions>();
                realm.RemoveAll<RPasswordPolicies>();
                realm.RemoveAll<RPasswordPoliciesAdmin>();
                realm.RemoveAll<RPasswordPoliciesUser>();
                realm.RemoveAll<RPasswordSettings>();
                realm.RemoveAll<RPasswordResponse>();
            });
        }

        /// <summary>
        /// Picks the policy by the current user's PasswordPolicyGroup: exactly "admin" uses the
        /// admin row, and any other value uses the user row. A missing row leaves all five fields
        /// unchanged.
        /// </summary>
        private void UpdatePolicies() {
            var db = DBManager.GetInstance();
            var passwordPolicyGroup = new UserManager().GetUser().PasswordPolicyGroup;
            if (passwordPolicyGroup == "admin") {
                var policy = db.All<RPasswordPoliciesAdmin>().FirstOrDefault();
                if (policy != null) {
                    this.minLength = policy.minlen;
                    this.minLowerCase = policy.lower;
                    this.minUpperCase = policy.upper;
                    this.minNumber = policy.number;
                    this.minSpecial = policy.special;
                }
            }
            else {
                var policy = db.All<RPasswordPoliciesUser>().FirstOrDefault();
                if (policy != null) {
                    this.minLength = policy.minlen;
                    this.minLowerCase = policy.lower;
                    this.minUpperCase = policy.upper;
                    this.minNumber = policy.number;
                    this.minSpecial = policy.special;
                }
            }
        }

        /// <summary>
        /// Length is checked first and then each class; once a check fails, IsValid stays false
        /// while later checks still record their counts. Example with minLength 8 and one digit and
        /// one upper-case letter required: "abcdefg1" has length 8 and one digit but no upper-case
        /// letter, so IsValid ends false. An exception marks the result invalid instead of
        /// throwing.
        /// </summary>
        public PolicyResult CheckPolicies(string password) {
            var result = new PolicyResult {
                IsValid = true
            };

            try {
                // A null password is checked as empty, so it fails whenever any minimum is above
                // zero.
                if (password == null) {
                    password = string.Empty;
                }

                result.LengthCondition = this.minLength;
                result.LengthResult = password.Length;
                result.IsValid = result.LengthResult >= result.LengthCondition;
                foreach (var variation in PasswordVariations) {
                    var condition = 0;
                    switch (variation) {
                        case PASSWORD_VARIATION_NUMBERS:
                            condition = this.minNumber;
                            break;
                        case PASSWORD_VARIATION_LOWER_CASE_CHARACTERS:
                            condition = this.minLowerCase;
                            break;
                        case PASSWORD_VARIATION_UPPER_CASE_CHARACTERS:
                            condition = this.minUpperCase;
                            break;
                        case PASSWORD_VARIATION_SPECIAL_CHARACTERS:
                            condition = this.minSpecial;
                            break;
                    }

                    // Counts every non-overlapping match, so "a1b2" gives 2 for the digit class.
                    var matchCount = Regex.Matches(password, variation).Count;
                    result.VariationConditions.Add(variation, condition);
                    result.VariationResults.Add(variation, matchCount);
                    if (result.IsValid) {
                        result.IsValid = matchCount >= condition;
                    }
                }
            }
            catch (Exception e) {
                result.IsValid = false;
                Logger.WriteLine(e.Message);
            }

            return result;
        }

        /// <summary>
        /// Scores on a scale where 1.0 equals 100 points, and the result is not capped, so long
        /// varied passwords exceed 1. Null or whitespace-only input returns 0, and an exception
        /// returns the points reached so far divided by 100.
        /// </summary>
        public double CalculateStrength(string password) {
            double score = 0;
            try {
                if (!string.IsNullOrWhiteSpace(password)) {
                    var occurances = new Dictionary<char, int>();
                    foreach (var character in password) {
                        if (!occurances.ContainsKey(character)) {
                            occurances.Add(character, 0);
                        }

                        occurances[character]++;
                        // Each repeat of a character is worth less, because its n-th occurrence
                        // adds 5/n. For "aab" that is 5 + 2.5 + 5 = 12.5 points.
                        score += 5.0 / occurances[character];
                    }

                    double variations = 0;
                    foreach (var variation in PasswordVariations) {
                        variations += Regex.Match(password, variation).Success ? 1 : 0;
                    }

                    // The number of classes present at least once is reduced by one and multiplied
                    // by 10, so one class adds nothing and all four add 30. A string matching
                    // none, such as "_", loses 10. "aab" has one class, so it stays at 12.5 and is
                    // returned as 0.125.
                    score += (variations - 1) * 10;
                }
            }
            catch (Exception e) {
                Logger.WriteLine(e.Message);
            }

            return score / 100;
        }

        #endregion

        #endregion
    }
}
