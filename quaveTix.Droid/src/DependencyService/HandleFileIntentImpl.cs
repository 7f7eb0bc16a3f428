/*
 * Opens a file path in another app that can view its MIME type, and tells the user about problems
 * through Android toasts. OpenExternalAppByMimeType first checks three things: that a MainActivity
 * is current, that both arguments are non-blank, and that IsAppAvailableForMimeType finds at least
 * one matching activity. Only then does it turn the path into a content URI through a FileProvider
 * and start a view intent wrapped in an app chooser. Each handled failure ends in a toast, shown
 * only while the activity is not finishing, rather than an exception for the caller. ErrorOccured
 * is raised only when OnErrorOccured is called.
 */
using System;
using Plugin.CurrentActivity;
using quaveTix.Core;
using quaveTix.Droid;
using quaveTix.UI.ViewModels;
using Android.Content;
using Android.Content.PM;
using Android.Widget;
using AndroidX.Core.Content;
using Java.IO;
using Xamarin.Forms;
using quaveTix.UI.Helper;

// IHandleFileIntent methods for Android
namespace quaveTix.Droid.DependencyService
{
    public class HandleFileIntentImpl : IHandleFileIntent
    {
        private static readonly string Tag = typeof(HandleFileIntentImpl).FullName;
        
        public event EventHandler<string> ErrorOccured;
        public void OnErrorOccured(string errorMsg)
        {
            ErrorOccured?.Invoke(this, errorMsg);
        }

        // Open a file on an external app by it's mime type (e.g. Word, Excel, Text Editor, ...)
        public void OpenExternalAppByMimeType(string mimeType, string filePath)
        {
            // With no MainActivity in front there is nothing to attach a toast to, so this case
            // returns without any message.
            var currentActivity = CrossCurrentActivity.Current.Activity as MainActivity;
            if (currentActivity == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(mimeType) || string.IsNullOrWhiteSpace(filePath))
            {
                var toastMessageEmpty = global::Android.App.Application.Context.Resources?.GetString(Resource.String.opening_file_failed);
                if (!currentActivity.IsFinishing)
                {
                    var toastEmpty = Toast.MakeText(currentActivity, toastMessageEmpty, ToastLength.Long);
                    toastEmpty?.Show();
                }
                return;
            }

            // Availability is checked before the path is touched, so a type with no handler shows
            // open_with_failed and never reaches FileProvider.
            if (!IsAppAvailableForMimeType(mimeType))
            {
                var toastMessageNoApp = global::Android.App.Application.Context.Resources?.GetString(Resource.String.open_with_failed);
                if (!currentActivity.IsFinishing)
                {
                    var toastNoApp = Toast.MakeText(currentActivity, toastMessageNoApp, ToastLength.Long);
                    toastNoApp?.Show();
                }
                return;
            }
            
            try
            {
                File file = new File(filePath);
                // Converts the file system path into a content URI under the provider authority. A
                // file outside the provider's configured paths raises a Java exception here, and
                // the outer catch below turns it into a toast.
                var fileUri = FileProvider.GetUriForFile(currentActivity.ApplicationContext, "de.valbera.quavetix.fileprovider", file);
                var intent = new Intent(Intent.ActionView);
                intent.SetType(mimeType);
                intent.SetData(fileUri);
                // SetFlags replaces every flag with NoHistory, and AddFlags then adds the read
                // grant so the chosen app can open the content URI. Reversing these two calls
                // would drop the grant.
                intent.SetFlags(ActivityFlags.NoHistory);
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                // If the PackageManager is null, the coalescing throw raises
                // InvalidOperationException, which the last outer catch shows as a toast.
                intent.ResolveActivity(currentActivity.PackageManager ?? throw new InvalidOperationException());
                try
                {
                    var openWithMsg = global::Android.App.Application.Context.Resources?.GetString(Resource.String.open_with);
                    // The chooser lets the user pick among the matching apps and uses the
                    // localized open_with text as its title.
                    var chooserIntent = Intent.CreateChooser(intent, openWithMsg);
                    currentActivity.StartActivity(chooserIntent); // this can open the app chooser
                }
                catch (global::Java.Lang.Exception exc1)
                {
                    // Java exceptions from StartActivity show their own message. Any other .NET
                    // exception falls to the next catch, which shows the generic open_with_failed
                    // text.
                    var excMsg1 = exc1.Message;
                    if (!currentActivity.IsFinishing)
                    {
                        Toast.MakeText(CrossCurrentActivity.Current.Activity, excMsg1, ToastLength.Long)?.Show();
                    }
                }
                catch (Exception)
                {
                    var toastMessageNoApp = global::Android.App.Application.Context.Resources?.GetString(Resource.String.open_with_failed);
                    if (!currentActivity.IsFinishing)
                    {
                        Toast.MakeText(CrossCurrentActivity.Current.Activity, toastMessageNoApp, ToastLength.Long)?.Show();
                    }
                }
            }
            catch (global::Java.Lang.Exception exc)
            {
                var excMsg = exc.Message;
                if (!currentActivity.IsFinishing)
                {
                    Toast.MakeText(CrossCurrentActivity.Current.Activity, excMsg, ToastLength.Long)?.Show();
                }
            }
            catch (System.IO.IOException exc)
            {
                var excMsg = exc.Message;
                if (!currentActivity.IsFinishing)
                {
                    Toast.MakeText(CrossCurrentActivity.Current.Activity, excMsg, ToastLength.Long)?.Show();
                }
            }
            catch (InvalidOperationException exc)
            {
                var excMsg = exc.Message;
                if (!currentActivity.IsFinishing)
                {
                    Toast.MakeText(CrossCurrentActivity.Current.Activity, excMsg, ToastLength.Long)?.Show();
                }
            }
        }

        /// <summary>
        /// Queries activities for a bare intent that has only the MIME type set, with no action and
        /// flags 0. It answers false when no MainActivity or no PackageManager is available.
        /// </summary>
        private bool IsAppAvailableForMimeType(string mimeType)
        {
            var currentActivity = CrossCurrentActivity.Current.Activity as MainActivity;
            if (currentActivity == null)
            {
                return false;
            }
            
            var intent = new Intent();
            intent.SetType(mimeType);
            var availableApps = currentActivity.PackageManager?.QueryIntentActivities(intent, 0);
            if (availableApps != null)
            {
                foreach (var app in availableApps)
                {
                    // Logs the task affinity of each matching activity for diagnostics; this does
                    // not affect the result.
                    Logger.WriteLine("app: " + app.ActivityInfo?.TaskAffinity?.ToString());
                }
                return availableApps.Count > 0;
            }
            return false;
        }
        
    }
}
