/*
 * Handles the completion of a Firebase task and then makes sure PushManager holds the current
 * Firebase instance ID token and has synced it with Sam. The completion callback gets false if the
 * task failed and true if the token was already current and synced. Otherwise the callback is
 * handed to the PushHelperImpl dialog or hint that reports the sync result.
 */
using System;
using Android.Gms.Extensions;
using Android.Gms.Tasks;
using quaveTix.Droid.DependencyService;
using System.Threading.Tasks;
using Firebase.Iid;
using quaveTix.Manager.data.push;
using Xamarin.Forms;

namespace quaveTix.Droid.Push
{
    public class FirebaseRegTokenReceiveListener : Java.Lang.Object, IOnCompleteListener
    {
        private readonly Action<bool> completionCallback;

        public FirebaseRegTokenReceiveListener(Action<bool> completionCallback)
        {
            this.completionCallback = completionCallback;
        }

        public void OnComplete(Android.Gms.Tasks.Task task)
        {
            if (!task.IsSuccessful)
            {
                PushManager.Instance.SaveFirebaseErrorMessage(task.Exception != null ? task.Exception.Message : "Firebase unknown Exception");
                completionCallback?.Invoke(false);
                return;
            }

            // The token lookup and the Sam request run on a thread-pool thread, so the callback
            // may be invoked off the UI thread.
            System.Threading.Tasks.Task.Run(async () =>
            {
                IInstanceIdResult result = await FirebaseInstanceId.Instance.GetInstanceId().AsAsync<IInstanceIdResult>();
                UI.Helper.Logger.WriteLine("realm token and google token are different: " + (PushManager.Instance.GetToken() != result?.Token));

                // A resync happens when the fetched token differs from the stored one or when
                // IsSyncedWithSam is false. The new token is stored locally before the Sam request
                // is sent.
                if (PushManager.Instance.GetToken() != result?.Token || !PushManager.Instance.IsSyncedWithSam())
                {
                    UI.Helper.Logger.WriteLine("++ got NEW token -> save to db and send sam request");

                    PushManager.Instance.SetToken(result?.Token);
                    Manager.Api.Response.SamResponse response = await PushManager.Instance.SyncTokenWithSam(result?.Token, PushManager.Instance.GetObjectId());
                    if (!response.Success)
                    {
                        PushHelperImpl.ShowReplaceRequestErrorDialog(response.Message, completionCallback);
                    }
                    else
                    {
                        PushHelperImpl.ShowReplaceSuccessHint(completionCallback);
                    }
                }
                else
                {
                    // silent success
                    completionCallback?.Invoke(true);
                }
            });
        }
    }
}
