/*
 * Reads the user rights reply and replaces the locally stored rights and settings with it.
 * HandleUserRights checks the envelope, then in one Realm write clears both tables, adds each
 * right as a new RUserRights and adds each deserialized setting as it stands. Every failure, from
 * a refused reply to an exception while storing, is logged and returned as false rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using quaveTix.Core;
using quaveTix.UI.Helper;

namespace quaveTix.Manager.Api.Response
{
    /// <summary>
    /// The reply to User_Userrights: {"success": true, "msg": "", "data": {"rights": [{"right":
    /// "urEditMeasure", "value": "y"}, ..], "settings": [{"id": 1, "key": "surveyLicense", "value":
    /// "true", "ptaEffective": ".."}, ..]}}. The settings hold the module licences, role,
    /// isSuperUser and hasAccessToSysConfig.
    /// </summary>
    public class UserRightsResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("msg")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public UserRightsData Data { get; set; }

        /// <summary>
        /// Replaces the stored rights and settings with those of the reply.
        /// </summary>
        public bool HandleUserRights()
        {
            // A refused reply or one without data leaves the stored rights untouched.
            if (!Success || Data == null)
            {
                Logger.WriteLine($"User rights reply without data: {Message}");
                return false;
            }

            try
            {
                var realm = DBManager.GetInstance();
                // Without an open Realm nothing can be stored, and this path returns false without
                // logging.
                if (realm == null)
                {
                    return false;
                }

                realm.Write(() =>
                {
                    // Both tables are cleared first, so a right missing from the reply is gone
                    // afterwards; null lists leave the user with none.
                    realm.RemoveAll<RUserRights>();
                    realm.RemoveAll<RUserSetting>();

                    foreach (var right in Data.Rights ?? new List<UserRight>())
                    {
                        realm.Add(new RUserRights { Right = right.Right, Value = right.Value });
                    }

                    // Settings arrive already as Realm objects and are added directly, while
                    // rights are copied into new rows.
                    foreach (var setting in Data.Settings ?? new List<RUserSetting>())
                    {
                        realm.Add(setting);
                    }
                });
                return true;
            }
            catch (Exception e)
            {
                Logger.WriteLine($"Could not store user rights {e}");
                return false;
            }
        }

        public class UserRightsData
        {
            [JsonProperty("rights")]
            public IList<UserRight> Rights { get; set; }

            [JsonProperty("settings")]
            public IList<RUserSetting> Settings { get; set; }
        }

        public class UserRight
        {
            [JsonProperty("right")]
            public string Right { get; set; }

            [JsonProperty("value")]
            public string Value { get; set; }
        }
    }
}
