/*
 * Handles push registration and unregistration on Android. Init optionally checks the notification
 * permission, and may show a hint that opens the OS settings. It then obtains a Firebase instance
 * id on a background task, subscribes to a topic and reports the outcome through finishedCallback.
 * Unregistration first revokes the token on the server through PushManager, and only then
 * unsubscribes and deletes the instance id. Failed server calls show a try-again dialog that calls
 * itself again until success or cancel. The static replace dialogs run the same kind of retry loop
 * for a token sync with the server.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using AndroidX.Core.App;
using Firebase.Iid;
using Firebase.Messaging;
using LocalizationPortableLib;
using quaveTix.Droid.Push;
using quaveTix.Interfaces;
using quaveTix.Manager.Api.Response;
using quaveTix.Manager.data.push;
using quaveTix.UI.Helper;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace quaveTix.Droid.DependencyService
{
public class PushHelperImpl : IPushHelper
{
    /// <summary>
    /// When false, Init skips the permission check and goes straight to Firebase. The permission
    /// hint only runs when this is true, so the check after returning from settings reduces to the
    /// permission state itself.
    /// </summary>
    private readonly bool checkNotificationSystemSetting;

    /// <summary>
    /// The parameterless constructor turns the permission check on.
    /// </summary>
    public PushHelperImpl()
    {
        checkNotificationSystemSetting = true;
    }

    public PushHelperImpl(bool checkNotificationSystemSettings)
    {
        checkNotificationSystemSetting = checkNotificationSystemSettings;
    }

    /// <summary>
    /// Returns at once; the result arrives later through finishedCallback. It gives false if the
    /// current activity is not MainActivity, if permission is missing and not granted through the
    /// hint, or if a Firebase step fails.
    /// </summary>
    public void Init(Action<bool> finishedCallback)
    {
        Android.App.Activity currentActivity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
        MainActivity activity = currentActivity as MainActivity;
        if (activity == null)
        {
            finishedCallback?.Invoke(false);
            return;
        }

        // Gates Firebase registration on the permission outcome. It is resolved immediately, or
        // later by the hint dialog after the user acts.
        TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();

        if (!NotificationManagerCompat.From(activity).AreNotificationsEnabled() && checkNotificationSystemSetting)
        {
            //no notification permissions -> show hint and try again later
            ShowNoNotificationPermissionHint(activity, taskCompletionSource);
        }
        else
        {
            // Permission is present or the check is disabled, so registration may proceed.
            taskCompletionSource.SetResult(true);
        }

        //init on separate thread
        Task.Run(async () =>
        {
            //wait for the notification permission result
            if (!await taskCompletionSource.Task)
            {
                // The user cancelled the hint, or notifications were still off after returning
                // from settings.
                finishedCallback.Invoke(false);
                return;
            }

            //subscribe to topic to receive push service messages
            FirebaseInstanceId.Instance.GetInstanceId().AddOnCompleteListener(activity,
                new FirebaseRegTokenReceiveListener(success =>
                {
                    //callback for instance id result
                    if (success)
                    {
                        // The topic subscription starts only after an instance id was obtained.
                        // The subscription listener reports the final result to finishedCallback.
                        FirebaseMessaging.Instance
                            .SubscribeToTopic("sam_push_default")
                            .AddOnCompleteListener(activity,
                                new FirebaseTopicSubscriptionListener(finishedCallback));
                    }
                    else
                    {
                        finishedCallback.Invoke(false);
                    }
                }));
        });
    }

    /// <summary>
    /// Offers a single settings action plus cancel, and resolves the source exactly once on every
    /// branch. Any option other than the settings action, including cancel, resolves it with false.
    /// </summary>
    private void ShowNoNotificationPermissionHint(MainActivity activity,
        TaskCompletionSource<bool> taskCompletionSource)
    {
        MessageHelperImpl messageHelper = new MessageHelperImpl();
        messageHelper.DisplayActionSheet(
            PushManager.NO_PERMISSION_DIALOG_TITLE + ". " + PushManager.NO_PERMISSION_DIALOG_MSG,
            PushManager.ALERT_DIALOG_CANCEL,
            null,
            new[]
            {
                PushManager.NoPermissionDialogOpenAndroidOsSettings //show settings app action
            }
            ,
            async option =>
            {
                if (option.Equals(PushManager.NoPermissionDialogOpenAndroidOsSettings))
                {
                    //show settings app
                    activity.OsSettingsFinishedCompletionSource = new TaskCompletionSource<bool>();
                    // Opens the system settings screen with request code 105. The await below
                    // continues only once something completes the activity's
                    // OsSettingsFinishedCompletionSource; until then Init's background task keeps
                    // waiting.
                    activity.StartActivityForResult(new Intent(Android.Provider.Settings.ActionSettings),
                        105);

                    //wait for osSettings to finish an check notifications permission
                    await activity.OsSettingsFinishedCompletionSource.Task;

                    // Permission is read again after settings return, because the user may or may
                    // not have enabled notifications there.
                    bool success = NotificationManagerCompat.From(activity).AreNotificationsEnabled() &&
                                   checkNotificationSystemSetting;
                    taskCompletionSource.SetResult(success);
                }
                else
                {
                    taskCompletionSource.SetResult(false);
                }
            });
    }

    /// <summary>
    /// Revokes on the server first, so the device keeps its Firebase id and topic when the server
    /// call fails. The returned task completes once a dialog is shown, not when it is dismissed;
    /// finishedCallback carries the real outcome.
    /// </summary>
    public async Task UnregisterFromPushService(Action<bool> finishedCallback)
    {
        //send revoke request to sam server
        SamResponse revokeResponse = await PushManager.Instance.RevokeSamToken(PushManager.Instance.GetObjectId());

        if (revokeResponse.Success)
        {
            // The unsubscribe task is not awaited; deletion of the instance id follows right away.
            FirebaseMessaging.Instance.UnsubscribeFromTopic("sam_push_default"); //remove rt pushes

            // DeleteInstanceId is a blocking call, so it runs on the thread pool and not on the
            // caller's thread.
            await Task.Run(() => FirebaseInstanceId.Instance.DeleteInstanceId()); //remove instance id from device

            //success hint
            ShowRevokeRequestSuccessDialog(finishedCallback);
        }
        else
        {
            //error hint
            ShowRevokeRequestErrorDialog(revokeResponse.Message, finishedCallback);
        }
    }

    /// <summary>
    /// finishedCallback receives true only after the user taps Ok.
    /// </summary>
    private void ShowRevokeRequestSuccessDialog(Action<bool> finishedCallback)
    {
        MessageHelperImpl messageHelper = new MessageHelperImpl();
        messageHelper.DisplayAlert(
            PushManager.UNSUBSCRIBE_SUCCESS_ALERT_DIALOG_TITLE,
            PushManager.UNSUBSCRIBE_SUCCESS_ALERT_DIALOG_MSG,
            "Ok", null,
            (x) => { finishedCallback?.Invoke(true); });
    }

    /// <summary>
    /// x is true for the try-again button. Every failed retry opens a new instance of this dialog
    /// with the new server message, so the loop ends only on success or cancel.
    /// </summary>
    private void ShowRevokeRequestErrorDialog(string errorMsg, Action<bool> finishedCallback)
    {
        MessageHelperImpl messageHelper = new MessageHelperImpl();
        messageHelper.DisplayAlert(
            PushManager.ALERT_DIALOG_DEFAULT_ERROR_TITLE,
            string.IsNullOrWhiteSpace(errorMsg) ? PushManager.ALERT_DIALOG_DEFAULT_ERROR_MSG : errorMsg,
            PushManager.ALERT_DIALOG_TRY_AGAIN,
            PushManager.ALERT_DIALOG_CANCEL,
            async (x) =>
            {
                if (x)
                {
                    //try again
                    SamResponse revokeResponse =
                        await PushManager.Instance.RevokeSamToken(PushManager.Instance.GetObjectId());

                    if (revokeResponse.Success)
                    {
                        //fcm unsubscribe etc
                        await Task.Run(() =>
                        {
                            // On the retry path, the unsubscribe, the deletion and the success
                            // dialog all run inside Task.Run.
                            FirebaseMessaging.Instance.UnsubscribeFromTopic("sam_push_default");
                            FirebaseInstanceId.Instance.DeleteInstanceId();
                            ShowRevokeRequestSuccessDialog(finishedCallback);
                        });
                    }
                    else
                    {
                        //error hint
                        ShowRevokeRequestErrorDialog(revokeResponse.Message, finishedCallback);
                    }
                }
                else
                {
                    //cancel
                    finishedCallback?.Invoke(false);
                }
            });
    }

    /// <summary>
    /// Marshals to the main thread before showing the alert, so any thread may call it. A retry
    /// re-sends the current token and object id through SyncTokenWithSam. The recursive call on
    /// failure passes no title, so later dialogs show the default title. Only a null errorMsg falls
    /// back to the default text here.
    /// </summary>
    public static void ShowReplaceRequestErrorDialog(string errorMsg, Action<bool> completionCallback,
        string title = null)
    {
        Device.BeginInvokeOnMainThread(() =>
        {
            MessageHelperImpl messageHelper = new MessageHelperImpl();
            messageHelper.DisplayAlert(
                title ?? PushManager.ALERT_DIALOG_DEFAULT_ERROR_TITLE,
                errorMsg ?? PushManager.ALERT_DIALOG_DEFAULT_ERROR_MSG,
                PushManager.ALERT_DIALOG_TRY_AGAIN,
                PushManager.ALERT_DIALOG_CANCEL,
                async (x) =>
                {
                    if (x)
                    {
                        //try again
                        SamResponse
                            samResponse = await PushManager.Instance.SyncTokenWithSam(
                                PushManager.Instance.GetToken(),
                                PushManager.Instance.GetObjectId());

                        if (!samResponse.Success)
                        {
                            //error
                            ShowReplaceRequestErrorDialog(samResponse.Message, completionCallback);
                        }
                        else
                        {
                            //success replace
                            ShowReplaceSuccessHint(completionCallback);
                        }
                    }
                    else
                    {
                        //cancel
                        completionCallback?.Invoke(false);
                    }
                });
        });
    }

    /// <summary>
    /// Shows an info alert; completionCallback receives true after the user taps Ok.
    /// </summary>
    public static void ShowReplaceSuccessHint(Action<bool> completionCallback)
    {
        Device.BeginInvokeOnMainThread(() =>
        {
            MessageHelperImpl messageHelper = new MessageHelperImpl();
            messageHelper.DisplayAlert(
                "Info",
                PushManager.REPLACE_SUCCESS_ALERT_DIALOG_MSG,
                "Ok", null,
                (x) => { completionCallback?.Invoke(true); });
        });
    }
}
}
