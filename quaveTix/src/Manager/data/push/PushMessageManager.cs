/*
 * Stores received push notification payloads as RPushMessage records in Realm, where they can be
 * looked up later, and marks them as handled once processed. The constants list the payload keys
 * and destination values that message parsing uses. Each record gets its own GUID ObjectId, which
 * SetPushMessageHandled uses with Find, while callers search by the notification's MessageId. Most
 * reads check for a null realm and return null instead of failing.
 */
using System;
using System.Linq;
using LocalizationPortableLib;
using Realms;
using quaveTix.Core;
using quaveTix.Models.Push;

namespace quaveTix.Manager.data.push
{
    public class PushMessageManager
    {
        /// <summary>
        /// Destination value that gets the localized training dialog text in
        /// GetNotificationHandleDialogMessage.
        /// </summary>
        public const string DESTINATION_TRAINING = "dest_training";

        /// <summary>
        /// Keys of the iOS notification payload: the message id and the aps/alert dictionary with
        /// title, body and subtitle.
        /// </summary>
        public const string IOS_GCM_MESSAGE_ID_KEY = "gcm.message_id";
        public const string IOS_KEY_APS = "aps";
        public const string IOS_ALERT_KEY_ALERT = "alert";
        public const string IOS_ALERT_KEY_TITLE = "title";
        public const string IOS_ALERT_KEY_BODY = "body";
        public const string IOS_ALERT_KEY_SUBTITLE = "subtitle";

        /// <summary>
        /// Custom data keys that carry the message text, destination and field id.
        /// </summary>
        public const string MESSAGE_DATA_KEY_TITLE = "data_title";
        public const string MESSAGE_DATA_KEY_MESSAGE = "data_message";
        public const string MESSAGE_DATA_KEY_DESTINATION = "data_destination";
        public const string MESSAGE_DATA_KEY_FIELD_ID = "data_field_id";

        #region singleton

        private static volatile PushMessageManager _instance;
        private static readonly object SyncRoot = new object();

        private PushMessageManager()
        {
        }

        public static PushMessageManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new PushMessageManager();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion

        public void AddMessage(string messageId, string destination, string dataFieldId, string message)
        {
            var realm = DBManager.GetInstance();
            realm?.Write(() =>
            {
                // A new GUID is used as ObjectId on every call, so storing the same messageId
                // twice creates two records.
                var pushMessage = new RPushMessage
                {
                    ObjectId = Guid.NewGuid().ToString(),
                    MessageId = messageId,
                    Destination = destination,
                    DataFieldId = dataFieldId,
                    Message = message
                };

                realm.Add(pushMessage);
                pushMessage.Print();
            });
        }

        public RPushMessage GetLastMessage()
        {
            RPushMessage pushMessage = null;

            var realm = DBManager.GetInstance();
            if (realm != null)
            {
                // Returns the last record in the collection's order, or null when the table is
                // empty.
                pushMessage = realm.All<RPushMessage>().LastOrDefault();
            }

            return pushMessage;
        }

        public RPushMessage GetMessageById(string messageId)
        {
            RPushMessage pushMessage = null;

            var realm = DBManager.GetInstance();
            if (realm != null)
            {
                // When several records share a messageId, the first one found is returned.
                pushMessage = realm.All<RPushMessage>().FirstOrDefault(p => p.MessageId == messageId);
            }

            pushMessage?.Print();

            return pushMessage;
        }

        public void SetPushMessageHandled(string objectId)
        {
            var realm = DBManager.GetInstance();
            // Find looks the record up by primary key, so this takes the record's ObjectId and not
            // the notification's MessageId.
            var pushMessage = realm?.Find<RPushMessage>(objectId);
            if (pushMessage != null)
            {
                realm.Write(() => { pushMessage.Handled = true; });

                pushMessage.Print();
            }
        }

        public string GetNotificationHandleDialogMessage(string destination)
        {
            string dialogMessage;

            // Only the training destination has a localized text; every other destination,
            // including null, gets the fixed text "Handle ...".
            if (destination == DESTINATION_TRAINING)
            {
                dialogMessage = Localize.GetString("push_notification_handle_training_dialog_msg");
            }
            else
            {
                dialogMessage = "Handle ...";
            }

            return dialogMessage;
        }
    }
}
