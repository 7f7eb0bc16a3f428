/*
 * Manages this device's push registration state, which is kept in a single RPush record in Realm,
 * and syncs the push token with the server. GetPushObject creates that record on first use. The
 * setters write single fields to it, while the Is* readers report defaults if no record exists and
 * never create one. SyncTokenWithSam ("replace") and RevokeSamToken ("revoke") first record the
 * action, then upload through RequestFactory. They store the outcome in the SyncedWithSam and
 * PushEnabled flags. HandleFCMUpdate stores a new token and retries the sync. Firebase errors are
 * logged to a capped RPushError table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using Realms;
using Xamarin.Forms;
using quaveTix.Core;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models.Push;
using quaveTix.UI.Helper;
namespace quaveTix.Manager.data.push
{
    public class PushManager : quaveTix.Core.Manager
    {
        public const string TOPIC_SAM_DEFAULT = "sam_push_default";

        /// <summary>
        /// Static readonly strings are looked up once, when the type is first used, so a later
        /// language change is not reflected in them.
        /// </summary>
        public static readonly string ALERT_DIALOG_DEFAULT_ERROR_TITLE = Localize.GetString("Error");
        public static readonly string ALERT_DIALOG_DEFAULT_ERROR_MSG = Localize.GetString("Unknown_error");
        public static readonly string ALERT_DIALOG_CANCEL = Localize.GetString("Cancel");
        public static readonly string ALERT_DIALOG_TRY_AGAIN = Localize.GetString("common_label_try_again");

        /// <summary>
        /// These two titles fall back to an empty string when no localized text is returned; the
        /// other strings have no fallback.
        /// </summary>
        public static readonly string NO_PERMISSION_DIALOG_TITLE = Localize.GetString("push_no_permission_dialog_title") ?? "";
        public static readonly string NO_PERMISSION_DIALOG_MSG = Localize.GetString("push_no_permission_dialog_message") ?? "";
        public static readonly string NoPermissionDialogOpenAndroidOsSettings = Localize.GetString("push_no_permission_open_android_os_settings");

        public static readonly string REPLACE_SUCCESS_ALERT_DIALOG_MSG = Localize.GetString("push_replace_success_alert_msg");
        public static readonly string UNSUBSCRIBE_SUCCESS_ALERT_DIALOG_TITLE = Localize.GetString("push_unsubscribed_from_push_alert_title");
        public static readonly string UNSUBSCRIBE_SUCCESS_ALERT_DIALOG_MSG = Localize.GetString("push_unsubscribed_from_push_alert_msg");

        #region singleton

        /// <summary>
        /// Same double-checked locking singleton as the other managers: volatile field, lock object
        /// and private constructor.
        /// </summary>
        private static volatile PushManager _instance;
        private static readonly object SyncRoot = new object();

        private PushManager()
        {
        }

        public static PushManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new PushManager();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion

        /// <summary>
        /// The RPushError table is cleared once its count goes above this value; see
        /// SaveFirebaseErrorMessage.
        /// </summary>
        private const int MAX_ERROR_LOG_COUNT = 50;

        private const string API_IDENTIFIER = "Device";

        public const string REQUEST_REPLACE = "replace";
        public const string REQUEST_REVOKE = "revoke";

        /// <summary>
        /// The server sends this message when the token is already registered. SyncTokenWithSam
        /// compares it exactly and then counts the request as a success.
        /// </summary>
        private const string SAM_RESPONSE_MSG_ALREADY_KNOWN = "Token already known for that device";

        /// <summary>
        /// These instance fields are localized once, when the singleton is constructed.
        /// </summary>
        private readonly string noNetworkUnsubscribeFailed = Localize.GetString("push_could_not_unsubscribe_due_to_no_network_connection");
        private readonly string noNetworkSubscribeFailed = Localize.GetString("push_could_not_replace_due_to_no_network_connection");
        
        /// <summary>
        /// Writes a new RPush with only ObjectId set. The id is the given objectId, or a new GUID
        /// when objectId is null, empty or whitespace.
        /// </summary>
        public void InitPushObject(string objectId = null)
        {
            var realm = DBManager.GetInstance();
            var pushObject = new RPush();

            realm.Write(() =>
            {
                pushObject.ObjectId = string.IsNullOrWhiteSpace(objectId) ? Guid.NewGuid().ToString() : objectId;
                // With update set to true, Realm overwrites an existing object that has the same
                // primary key instead of throwing.
                realm.Add(pushObject, true);
            });

            pushObject.Print();
        }

        /// <summary>
        /// Every other accessor relies on there being one RPush record; if several exist, the first
        /// one is used. If none exists, one is created and then read back.
        /// </summary>
        private RPush GetPushObject()
        {
            var realm = DBManager.GetInstance();
            var pushObject = realm.All<RPush>().FirstOrDefault();
            if (pushObject == null)
            {
                InitPushObject();
                pushObject = realm.All<RPush>().FirstOrDefault();
            }

            return pushObject;
        }

        public string GetObjectId()
        {
            var pushObject = GetPushObject();

            // The null check covers the case where the record still cannot be read after
            // InitPushObject.
            return pushObject == null ? string.Empty : pushObject.ObjectId;
        }

        public string GetToken()
        {
            var pushObject = GetPushObject();

            return pushObject == null ? string.Empty : pushObject.RegistrationToken;
        }

        /// <summary>
        /// Reads the record directly, without GetPushObject, so checking the state never creates a
        /// record; with no record the answer is false.
        /// </summary>
        public bool IsPushEnabled()
        {
            var enabled = false;
            var pushObject = DBManager.GetInstance().All<RPush>().FirstOrDefault();
            if (pushObject != null)
                enabled = pushObject.PushEnabled;

            return enabled;
        }

        public bool IsAbleToUsePush()
        {
            // With no stored record, push counts as usable on iOS only; once a record exists, its
            // CanUsePush value decides.
            var canUse = Device.RuntimePlatform == Device.iOS;
            var pushObject = DBManager.GetInstance().All<RPush>().FirstOrDefault();
            if (pushObject != null)
                canUse = pushObject.CanUsePush;

            return canUse;
        }

        public bool IsSyncedWithSam()
        {
            var synced = false;
            var pushObject = DBManager.GetInstance().All<RPush>().FirstOrDefault();
            if (pushObject != null)
                synced = pushObject.SyncedWithSam;

            return synced;
        }

        public void SetCanUsePush(bool canUse)
        {
            var pushObject = GetPushObject();

            if (pushObject != null)
            {
                var realm = DBManager.GetInstance();

                realm.Write(() => { pushObject.CanUsePush = canUse; });

                pushObject.Print();
            }
        }

        public void SetPushEnabled(bool enabled)
        {
            var pushObject = GetPushObject();
            if (pushObject != null)
            {
                var realm = DBManager.GetInstance();

                // PushEnabled can only become true while CanUsePush is true. Calling
                // SetPushEnabled(true) when CanUsePush is false stores false.
                realm.Write(() => { pushObject.PushEnabled = pushObject.CanUsePush && enabled; });

                pushObject.Print();
            }
        }

        public void SetToken(string registrationToken)
        {
            var pushObject = GetPushObject();

            if (pushObject != null)
            {
                var realm = DBManager.GetInstance();

                realm.Write(() => { pushObject.RegistrationToken = registrationToken; });

                pushObject.Print();
            }
        }

        public void SetIsSyncedWithSam(bool synced)
        {
            var pushObject = GetPushObject();

            if (pushObject != null)
            {
                var realm = DBManager.GetInstance();

                realm.Write(() => { pushObject.SyncedWithSam = synced; });

                pushObject.Print();
            }
        }

        public void SetActionStatus(string action)
        {
            var pushObject = GetPushObject();

            if (pushObject != null)
            {
                var realm = DBManager.GetInstance();

                realm.Write(() => { pushObject.SyncActionStatus = action; });

                pushObject.Print();
            }
        }

        public void SaveFirebaseErrorMessage(string errorDescription, string errorReason = "",
            string errorRecoveryOptions = "", string errorSource = "")
        {
            Realm realm = DBManager.GetInstance();
            // The table is cleared only when the count is above the cap. Worked example: at 50
            // errors nothing is removed and the new one makes 51; the next call sees 51 > 50,
            // removes all 51 and adds one, leaving 1.
            if (realm.All<RPushError>().Count() > MAX_ERROR_LOG_COUNT)
            {
                using (var tr = realm.BeginWrite())
                {
                    var pushErrors = realm.All<RPushError>();
                    realm.RemoveRange(pushErrors);
                    tr.Commit();
                }
            }

            realm.Write(() =>
            {
                var pushError = new RPushError
                {
                    UtcDateTimeOffset = DateTimeOffset.UtcNow,
                    ErrorDescription = errorDescription,
                    ErrorReason = errorReason,
                    ErrorRecoverySuggestion = errorRecoveryOptions,
                    ErrorSource = errorSource
                };

                realm.Add(pushError);
            });
        }

        /// <summary>
        /// The token is always stored locally first. It is sent to the server only when a user is
        /// logged in.
        /// </summary>
        public async Task HandleFCMUpdate(string token)
        {
            SetToken(token);
            
            if (!UserManager.IsLoggedIn())
                return;
            
            // Instance is this same singleton; GetObjectId creates the RPush record if it is
            // missing.
            var response = await SyncTokenWithSam(token, Instance.GetObjectId());

            // If the first attempt fails, up to five more are made, with a one-second pause after
            // each failed retry. That is at most six requests and about five seconds of waiting.
            if (!response.Success)
            {
                var tryCount = 0;
                while (tryCount < 5)
                {
                    Logger.WriteLine("Received new Token. Try to send to sam (try count " + tryCount + ")");

                    response = await SyncTokenWithSam(token, Instance.GetObjectId());

                    if (response.Success)
                    {
                        Logger.WriteLine("Success sending new token (try count " + tryCount);
                        break;
                    }

                    await Task.Delay(1000);
                    tryCount++;
                }

                // tryCount reaches 5 only when every retry failed, because a successful retry
                // breaks out while tryCount is still below 5.
                if (tryCount >= 5)
                {
                    Logger.WriteLine("Failed sending new token to sam -> push is not active");
                }
            }
            else
            {
                Logger.WriteLine("Success sending new token on first try");
            }
        }

        public async Task<SamResponse> SyncTokenWithSam(string pushToken, string pushObjectId)
        {
            var response = new SamResponse();

            // The action is recorded before the permission check, so it is set even when nothing
            // is sent.
            SetActionStatus(REQUEST_REPLACE);

            if (await IsDownloadPermitted())
            {
                var um = new UserManager();
                var user = um.GetUser();

                // This early return leaves SyncedWithSam and PushEnabled unchanged, unlike the
                // other outcomes of this method.
                if (user == null)
                {
                    response.Success = false;
                    response.Message = "could not find user";

                    return response;
                }

                var parameters = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("action", REQUEST_REPLACE),
                    new KeyValuePair<string, string>("token", pushToken),
                    new KeyValuePair<string, string>("userId", user.Id.ToString()),
                    new KeyValuePair<string, string>("identifier", pushObjectId)
                };

                response = await RequestFactory
                    .Create(RequestType.Default)
                    .SetTimeout(6000)
                    .Upload(API_IDENTIFIER, parameters);

                // An "already known" reply counts as success, so re-sending the current token does
                // not leave push disabled.
                if (response.Message == SAM_RESPONSE_MSG_ALREADY_KNOWN)
                    response.Success = true;

                Logger.WriteLine("PushManager->UpdateToken success:" + response.Success + " msg:" + response.Message);
            }
            else
            {
                response.Message = noNetworkSubscribeFailed;
            }

            // Both flags follow the result. A failed or offline sync marks push as not synced and
            // disabled; success enables it, subject to CanUsePush.
            SetIsSyncedWithSam(response.Success);
            SetPushEnabled(response.Success);

            return response;
        }

        public async Task<SamResponse> RevokeSamToken(string pushObjectId)
        {
            var response = new SamResponse();

            // The revoke action is recorded before any request, as in SyncTokenWithSam.
            SetActionStatus(REQUEST_REVOKE);

            if (await IsDownloadPermitted())
            {
                var parameters = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("action", REQUEST_REVOKE),
                    new KeyValuePair<string, string>("identifier", pushObjectId)
                };

                response = await RequestFactory.Create(RequestType.Default)
                    .SetTimeout(6000)
                    .Upload(API_IDENTIFIER, parameters);

                // The flags are set the opposite way from a replace. A successful revoke marks the
                // state as synced and disables push, while a failed revoke leaves push enabled (if
                // CanUsePush allows).
                SetIsSyncedWithSam(response.Success);
                SetPushEnabled(!response.Success);

                Logger.WriteLine("revoke response -> " + response.Success + " " + response.Message);
            }
            else
            {
                // Offline, the revoke is not sent, so the state is marked unsynced and push stays
                // enabled, subject to CanUsePush.
                SetIsSyncedWithSam(false);
                SetPushEnabled(true);
                response.Message = noNetworkUnsubscribeFailed;
            }

            return response;
        }

        /// <summary>
        /// Only logs the notification text; nothing is stored and no UI is shown.
        /// </summary>
        public void HandleMessage(string title, string body, string subtitle = "")
        {
            Logger.WriteLine("received " + title + " | " + body + " | " + subtitle + " ");
        }
    }
}
