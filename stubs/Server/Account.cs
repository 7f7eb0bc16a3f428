// Stand-in for the company's SAM server: connection check, labels, login, rights and settings,
// password policy, change and reset, push device registration.
using System.Text;
using System.Text.Json.Nodes;
using static SamServer.Sam;

namespace SamServer
{
    public static class Account
    {
        /// <summary>The app's connection check; a system in maintenance answers as offline.</summary>
        public static Reply Ping(Call call) => Bool(call.System, "online") ? Ok() : Fail(503, "systemOffline");

        /// <summary>The URL check: the host names a system of this server.</summary>
        public static Reply CheckUrl(Call call) => Ok(new JsonObject { ["name"] = Str(call.System, "name") });

        /// <summary>The label groups in the language of QUAVETIX-LNG, English when there are none in it.</summary>
        public static Reply Labels(Call call)
        {
            var labels = Data["labels"];
            return Ok(Copy(labels?[call.Header("QUAVETIX-LNG")] ?? labels?["en"]));
        }

        /// <summary>
        /// Login by name and password (QUAVETIX-AUTH-USER/-PW or HTTP basic auth) or by the user
        /// token of an earlier login. Refusals are non-2xx with the code in "msg": system checks
        /// first, then the account (noAccess, maxLoginAttempts after N wrong passwords in a row,
        /// locked, license).
        /// </summary>
        public static Reply Login(Call call)
        {
            var system = call.System;
            if (!Bool(system, "activated"))
            {
                return Fail(403, "systemNotActivated");
            }

            if (!Bool(system, "online"))
            {
                return Fail(503, "systemOffline");
            }

            if (!Bool(system, "licensed"))
            {
                return Fail(403, "license");
            }

            var (login, password) = Credentials(call);
            JsonObject user;
            string token = null;
            if (login != null)
            {
                user = FindUser(login);
                if (user == null)
                {
                    return Fail(401, "noAccess");
                }

                var refusal = CheckPassword(system, user, password);
                if (refusal != null)
                {
                    return refusal;
                }
            }
            else
            {
                token = call.Header("SAM-TOKEN-USER");
                user = SessionUser(system, token);
                if (user == null)
                {
                    return Fail(401, "noAccess");
                }
            }

            if (Bool(user, "locked"))
            {
                return Fail(403, "locked");
            }

            if (user["licensed"] is JsonValue && !Bool(user, "licensed"))
            {
                return Fail(403, "license");
            }

            token ??= IssueToken(system, user);
            return Ok(new JsonObject
            {
                ["id"] = user["id"]?.GetValue<int>() ?? 0,
                ["loginName"] = Str(user, "login"),
                ["firstName"] = Str(user, "firstName"),
                ["lastName"] = Str(user, "lastName"),
                ["token"] = token,
                ["ptaEffective"] = Now(),
                ["role"] = Str(user, "role"),
                ["changePassword"] = Bool(user, "changePassword") && PasswordRecord(user) == null,
                ["passwordPolicyGroup"] = Str(user, "passwordPolicyGroup"),
            });
        }

        /// <summary>
        /// Rights as [{right, value}]: "y" for the account's "rights", "n" for the others of the
        /// catalogue. Settings as [{id, key, value, ptaEffective}]: the account's "settings", its
        /// role, and each licence of the catalogue, "true" only when both the system and the
        /// account hold it.
        /// </summary>
        public static Reply UserRights(Call call)
        {
            var granted = Strings(call.User["rights"]).ToHashSet();
            var rights = Strings(Data["rights"]).Union(granted).Select(r =>
                (JsonNode)new JsonObject { ["right"] = r, ["value"] = granted.Contains(r) ? "y" : "n" });

            var values = new Dictionary<string, string> { ["role"] = Str(call.User, "role") };
            foreach (var (key, value) in call.User["settings"] as JsonObject ?? new JsonObject())
            {
                values[key] = value?.ToString();
            }

            var licensed = Strings(call.System["licenses"]).Intersect(Strings(call.User["licenses"])).ToHashSet();
            foreach (var licence in Strings(Data["licenses"]))
            {
                values[licence] = licensed.Contains(licence) ? "true" : "false";
            }

            var id = 0;
            var settings = values.Select(v => (JsonNode)new JsonObject
            {
                ["id"] = ++id, ["key"] = v.Key, ["value"] = v.Value, ["ptaEffective"] = DataDate,
            });
            return Ok(new JsonObject { ["rights"] = Array(rights), ["settings"] = Array(settings) });
        }

        /// <summary>The password policies of data.json and a sentence describing each.</summary>
        public static Reply PasswordPolicies(Call call)
        {
            var policies = Data["passwordPolicies"]?.AsObject() ?? new JsonObject();
            var conditions = new JsonObject();
            foreach (var (group, policy) in policies)
            {
                conditions[group] = Describe(policy);
            }

            return Ok(new JsonObject { ["policies"] = Copy(policies), ["conditions"] = conditions });
        }

        /// <summary>
        /// Checks the old password, the repetition and the account's policy. "val" is "changed" on
        /// success, and the session then goes on under the new token.
        /// </summary>
        public static Reply ChangePassword(Call call)
        {
            var user = call.User;
            var policy = Data["passwordPolicies"]?[Str(user, "passwordPolicyGroup") == "admin" ? "admin" : "user"];
            var oldPassword = call["passwdold"];
            var newPassword = call["passwdnew"];
            var record = PasswordRecord(user);
            var history = Strings(record?["history"]).Prepend(CurrentPassword(user)).ToList();

            string val, label;
            if (oldPassword != CurrentPassword(user))
            {
                (val, label) = ("wrongPassword", "The current password is not correct.");
            }
            else if (newPassword != call["passwdnew1"])
            {
                (val, label) = ("notEqual", "The new passwords do not match.");
            }
            else if (!Meets(policy, newPassword))
            {
                (val, label) = ("policy", "The new password does not meet the password policy.");
            }
            else if (history.Take(Math.Max(1, policy?["chronicle"]?.GetValue<int>() ?? 1)).Contains(newPassword))
            {
                (val, label) = ("chronicle", "The new password was used before.");
            }
            else
            {
                State.Section("passwords")[Key(user)] = new JsonObject
                {
                    ["password"] = newPassword,
                    ["history"] = Array(history.Take(10).Select(p => (JsonNode)p)),
                    ["changed"] = Now(),
                };
                State.Section("tokens").Remove(call.Token);
                State.Changed();
                return Ok(new JsonObject
                {
                    ["val"] = "changed",
                    ["token"] = IssueToken(call.System, user),
                    ["label"] = "The password has been changed.",
                    ["passwordPolicyText"] = Describe(policy),
                });
            }

            return Ok(new JsonObject { ["val"] = val, ["token"] = string.Empty, ["label"] = label, ["passwordPolicyText"] = Describe(policy) });
        }

        /// <summary>Records a reset request for the account named by login name or e-mail.</summary>
        public static Reply ResetPassword(Call call)
        {
            var name = call["usrAuth"];
            var user = FindUser(name) ?? Objects(Data["users"])
                .FirstOrDefault(u => string.Equals(Str(u, "email"), name, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                return Soft("unknownUser");
            }

            State.Section("passwordResets")[Key(user)] = Now();
            State.Changed();
            return Ok();
        }

        /// <summary>Stores the push token of a device; a token already stored for it is refused as known.</summary>
        public static Reply RegisterDevice(Call call)
        {
            var identifier = call["identifier"];
            var pushToken = call["token"];
            if (string.IsNullOrEmpty(identifier) || string.IsNullOrEmpty(pushToken))
            {
                return Soft("missingParameter");
            }

            var devices = State.Section("devices");
            if (Str(devices[identifier], "token") == pushToken && Str(devices[identifier], "login") == Key(call.User))
            {
                return Soft("Token already known for that device");
            }

            devices[identifier] = new JsonObject
            {
                ["token"] = pushToken, ["userId"] = call["userId"], ["login"] = Key(call.User), ["updated"] = Now(),
            };
            State.Changed();
            return Ok();
        }

        public static Reply RevokeDevice(Call call)
        {
            if (!State.Section("devices").Remove(call["identifier"]))
            {
                return Soft("unknownDevice");
            }

            State.Changed();
            return Ok();
        }

        private static (string Login, string Password) Credentials(Call call)
        {
            var login = call.Header("QUAVETIX-AUTH-USER");
            if (!string.IsNullOrEmpty(login))
            {
                return (login, call.Header("QUAVETIX-AUTH-PW"));
            }

            var authorization = call.Header("Authorization");
            if (authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    var pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization[6..].Trim()));
                    var colon = pair.IndexOf(':');
                    if (colon > 0)
                    {
                        return (pair[..colon], pair[(colon + 1)..]);
                    }
                }
                catch (FormatException)
                {
                }
            }

            return (null, null);
        }

        /// <summary>
        /// Counts wrong passwords per system and account; from the system's maxLoginAttempts on,
        /// the account is refused for lockMinutes, even with the right password.
        /// </summary>
        private static Reply CheckPassword(JsonObject system, JsonObject user, string password)
        {
            var failures = State.Section("loginFailures");
            var key = $"{Str(system, "id")}/{Key(user)}";
            var max = system["maxLoginAttempts"]?.GetValue<int>() ?? 0;
            var failure = failures[key];
            var last = DateTime.TryParse(Str(failure, "last"), out var time) ? time : DateTime.MinValue;
            var count = last.AddMinutes(system["lockMinutes"]?.GetValue<int>() ?? 15) > DateTime.Now
                ? failure?["count"]?.GetValue<int>() ?? 0
                : 0;

            if (max > 0 && count >= max)
            {
                return Fail(403, "maxLoginAttempts");
            }

            if (password == CurrentPassword(user))
            {
                if (failures.Remove(key))
                {
                    State.Changed();
                }

                return null;
            }

            failures[key] = new JsonObject { ["count"] = ++count, ["last"] = Now() };
            State.Changed();
            return max > 0 && count >= max ? Fail(403, "maxLoginAttempts") : Fail(401, "noAccess");
        }

        private static string IssueToken(JsonObject system, JsonObject user)
        {
            var token = NewToken();
            State.Section("tokens")[token] = new JsonObject { ["login"] = Key(user), ["system"] = Str(system, "id"), ["issued"] = Now() };
            State.Changed();
            return token;
        }

        private static string Key(JsonObject user) => Str(user, "login").ToLowerInvariant();

        private static JsonNode PasswordRecord(JsonObject user) => State.Section("passwords")[Key(user)];

        private static string CurrentPassword(JsonObject user) =>
            PasswordRecord(user)?["password"]?.ToString() ?? Str(user, "password");

        private static bool Meets(JsonNode policy, string password)
        {
            int Min(string key) => policy?[key]?.GetValue<int>() ?? 0;
            return password.Length >= Min("minlen")
                   && password.Count(char.IsLower) >= Min("lower")
                   && password.Count(char.IsUpper) >= Min("upper")
                   && password.Count(char.IsDigit) >= Min("number")
                   && password.Count(c => !char.IsLetterOrDigit(c)) >= Min("special");
        }

        private static string Describe(JsonNode policy)
        {
            if (policy == null)
            {
                return string.Empty;
            }

            var parts = new List<string>();
            void Add(string key, string text)
            {
                var n = policy[key]?.GetValue<int>() ?? 0;
                if (n > 0)
                {
                    parts.Add($"{n} {text}");
                }
            }

            Add("minlen", "characters");
            Add("lower", "lower-case letter(s)");
            Add("upper", "upper-case letter(s)");
            Add("number", "digit(s)");
            Add("special", "special character(s)");
            var text = parts.Count == 0 ? "Any password is accepted." : $"At least {string.Join(", ", parts)}.";
            var chronicle = policy["chronicle"]?.GetValue<int>() ?? 0;
            return chronicle > 0 ? $"{text} It must differ from the last {chronicle} password(s)." : text;
        }
    }
}
