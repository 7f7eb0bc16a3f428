/*
 * Handles Firebase Cloud Messaging callbacks. New registration tokens go to the push manager in
 * the background. When push is enabled, data messages are stored with the push message manager and
 * shown as a system notification. SendNotification creates the channel on Android 8 and later and
 * builds an intent to MainActivity that carries the message id and destination. Tapping the
 * notification opens MainActivity with those extras.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using AndroidX.Core.App;
using Firebase.Messaging;
using quaveTix.Manager.data.push;
using quaveTix.UI.Helper;

namespace quaveTix.Droid.Services
{
    public class FirebaseNotificationService : FirebaseMessagingService
    {
        const string TAG = "FirebaseNotificationService";
        private const string NOTIFICATION_CHANNEL_ID = "sam_notification_channel_id_01";

        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
            // Task.Run lets the callback return without waiting for the async update; exceptions
            // from it are not observed here.
            Task.Run(async () =>
            {
                await PushManager.Instance.HandleFCMUpdate(token);
            });
			

        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            Logger.WriteLine("From:" + message.From + " messageType:" + message.MessageType);
            // With push disabled the message is dropped entirely, not stored.
            if (!PushManager.Instance.IsPushEnabled())
            {
                return;
            }
            // Only the data payload is read, so a message with no data pairs produces nothing.
            if (message.Data != null && message.Data.Any())
            {
                // never use different keys here
                var title = message.Data.ContainsKey("data_title") ? message.Data["data_title"] : string.Empty;
                // Missing keys fall back to an empty string, so a message that carries only some
                // keys is still stored and shown.
                var text = message.Data.ContainsKey("data_message") ? message.Data["data_message"] : string.Empty;
                var destination = message.Data.ContainsKey("data_destination") ? message.Data["data_destination"] : string.Empty;
                var fieldId = message.Data.ContainsKey("data_field_id") ? message.Data["data_field_id"] : string.Empty;
                // Stored before the notification is posted, keyed by the Firebase message id that
                // the tap intent also carries.
                PushMessageManager.Instance.AddMessage(message.MessageId, destination, fieldId, text);
                SendNotification(title, text, "#FFFFFF", message.MessageId, destination);
            }
           
        }
        

        public override void OnDeletedMessages()
        {
            base.OnDeletedMessages();
        }


        private void SendNotification(string title, string message, string color, string messageId, string dataDestination)
        { 
            NotificationManager notificationManager = (NotificationManager)GetSystemService(NotificationService);
            // Notification channels exist from API 26 (O); on older versions the builder's channel
            // id has no effect.
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
            {
                NotificationChannel channel = new NotificationChannel(NOTIFICATION_CHANNEL_ID, "Sam Notifications", NotificationImportance.High) { Description = "Sam Infos" };
                channel.EnableLights(true);
                channel.LightColor = Color.Red;
                channel.SetVibrationPattern(new long[] { 0, 1000, 500, 1000 });
                channel.EnableVibration(false);
                notificationManager.CreateNotificationChannel(channel);
            }

            var notificationIntent = new Intent(this, typeof(MainActivity));
            notificationIntent.PutExtra("PushMessageId", messageId);
            notificationIntent.PutExtra("PushDataDestination", dataDestination);
            // SingleTop reuses a MainActivity that is already on top; that instance receives the
            // extras as a new intent instead of being created again.
            notificationIntent.SetFlags(ActivityFlags.SingleTop);
            // A random request code keeps each PendingIntent distinct, so one notification's
            // extras do not overwrite another's. OneShot lets it fire once, and Immutable keeps
            // its extras fixed.
            var requestCode = new Random().Next();
            var pendingIntent = PendingIntent.GetActivity(this,
                requestCode,
                notificationIntent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

            var notificationBuilder = new NotificationCompat.Builder(this, NOTIFICATION_CHANNEL_ID)
                .SetSmallIcon(Resource.Drawable.ic_launcher_notificationbar)
                .SetShowWhen(true)
                .SetColor(Color.ParseColor(color))
                .SetAutoCancel(true)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetContentIntent(pendingIntent)
                .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                .SetVisibility((int)NotificationVisibility.Public);

            // Every post uses id 0, so a new message replaces the notification already shown
            // instead of adding another.
            notificationManager.Notify(0, notificationBuilder.Build());
        }

    }         
}
