/*
 * Reports the result of a Firebase topic subscription task. On failure it saves the exception's
 * message and localized message through PushManager and passes false to the callback; otherwise it
 * passes true.
 */
using System;
using Android.Gms.Tasks;
using quaveTix.Manager.data.push;

namespace quaveTix.Droid.Push
{
    public class FirebaseTopicSubscriptionListener : Java.Lang.Object, IOnCompleteListener
    {
        private readonly Action<bool> finishedCallback;

        public FirebaseTopicSubscriptionListener(Action<bool> finishedCallback)
        {
            this.finishedCallback = finishedCallback;
        }

        public void OnComplete(Task task)
        {
            if (!task.IsSuccessful)
            {
                PushManager.Instance.SaveFirebaseErrorMessage(task.Exception?.Message, task.Exception?.LocalizedMessage);
                finishedCallback?.Invoke(false);
                return;
            }

            finishedCallback?.Invoke(true);
        }
    }
}
