/*
 * Requests Android runtime permissions for storage, camera and location, and checks whether
 * location services, Bluetooth and power-save mode are on. Each request method first checks the
 * current grant. If Android says a rationale should be shown, it displays a non-cancelable
 * explanation dialog through MessageHelperImpl and awaits the button choice through a
 * TaskCompletionSource. It then calls PerformRequestPermission, which awaits a
 * TaskCompletionSource that it stores on MainActivity. Callbacks receive a grant flag and a result
 * string: (true, "") when the permission is already granted, and (false, "denied") when the
 * explanation is refused.
 */
using Android;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using AndroidX.Core.Content;
using LocalizationPortableLib;
using Plugin.CurrentActivity;
using quaveTix.Interfaces;
using quaveTix.UI.Helper;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Android.Manifest;

namespace quaveTix.Droid.DependencyService
{
    public class PermissionHelperImpl : IPermissionHelper
    {
        /// <summary>
        /// Request codes passed to RequestPermissions to tell the three kinds of request apart.
        /// They must stay distinct.
        /// </summary>
        private const int PermissionStorageCode = 200;
        private const int PermissionCameraCode = 201;
        private const int PermissionLocationCode = 202;

        public async Task RequestStoragePermission(Action<bool, string> callback)
        {
            // Only WriteExternalStorage is checked here and for the rationale below, whichever
            // permission list is requested.
            if (ContextCompat.CheckSelfPermission(CrossCurrentActivity.Current.Activity, Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted)
            {
                List<string> permissions = new List<string>();
                // From Android 13 (API 33) the media-specific read permissions are requested
                // instead of the external-storage pair.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                {
                    permissions.Add(Permission.ReadMediaImages);
                    permissions.Add(Permission.ReadMediaAudio);
                    permissions.Add(Permission.ReadMediaVideo);
                }
                else
                {
                    permissions.Add(Permission.WriteExternalStorage);
                    permissions.Add(Permission.ReadExternalStorage);
                }

                if (CrossCurrentActivity.Current.Activity.ShouldShowRequestPermissionRationale(Permission.WriteExternalStorage))
                {
                    // Turns the dialog's button callback into an awaitable result: true for Ok,
                    // false for Cancel. The dialog is not cancelable, so only a button press
                    // completes the task.
                    TaskCompletionSource<bool> taskCompletionSourceTryAgainDialog = new TaskCompletionSource<bool>();
                    MessageHelperImpl dh = new MessageHelperImpl();
                    dh.DisplayAlert("Info", Localize.GetString("permission_android_external_storage_description"), "Ok", Localize.GetString("Cancel"), tryAgainSelected =>
                    {
                        taskCompletionSourceTryAgainDialog.SetResult(tryAgainSelected);
                    });

                    if (await taskCompletionSourceTryAgainDialog.Task)
                    {
                        (bool permissionGiven, string permissionResult) = await PerformRequestPermission(permissions.ToArray(), PermissionStorageCode);
                        callback?.Invoke(permissionGiven, permissionResult);
                    }
                    else
                    {
                        callback?.Invoke(false, "denied");
                    }
                }
                else
                {
                    // request now
                    (bool permissionGiven, string permissionResult) = await PerformRequestPermission(permissions.ToArray(), PermissionStorageCode);
                    callback?.Invoke(permissionGiven, permissionResult);
                }
            }
            else
            {
                // Already granted: reported as success with an empty result string, and no request
                // is made.
                callback?.Invoke(true, string.Empty);
            }
        }

        /// <summary>
        /// Same flow as RequestStoragePermission for the single Camera permission, except that the
        /// callback returns a Task and each call to it is awaited.
        /// </summary>
        public async Task RequestCameraPermission(Func<bool, string, Task> callback)
        {
            if (ContextCompat.CheckSelfPermission(CrossCurrentActivity.Current.Activity, Permission.Camera) != Android.Content.PM.Permission.Granted)
            {
                string[] permission = new string[] { Permission.Camera };

                if (CrossCurrentActivity.Current.Activity.ShouldShowRequestPermissionRationale(Permission.Camera))
                {
                    TaskCompletionSource<bool> taskCompletionSourceTryAgainDialog = new TaskCompletionSource<bool>();
                    MessageHelperImpl dh = new MessageHelperImpl();
                    dh.DisplayAlert("Info", Localize.GetString("permission_android_camera_description"), "Ok", Localize.GetString("Cancel"), tryAgainSelected =>
                    {
                        taskCompletionSourceTryAgainDialog.SetResult(tryAgainSelected);
                    });

                    if (await taskCompletionSourceTryAgainDialog.Task)
                    {
                        (bool permissionGiven, string permissionResult) = await PerformRequestPermission(permission, PermissionCameraCode);
                        if (callback != null) await callback(permissionGiven, permissionResult);
                    }
                    else
                    {
                        if (callback != null) await callback(false, "denied");
                    }
                }
                else
                {
                    // request now
                    (bool permissionGiven, string permissionResult) = await PerformRequestPermission(permission, PermissionCameraCode);
                    if (callback != null) await callback(permissionGiven, permissionResult);
                }
            }
            else
            {
                if (callback != null) await callback(true, string.Empty);
            }
        }

        /// <summary>
        /// Returns true if either the GPS or the network location provider is enabled. A missing
        /// LocationManager gives false. A Java exception is shown to the user in an Ok-only alert
        /// and also gives false.
        /// </summary>
        public bool CheckLocationServiceEnabled()
        {
            Android.Locations.LocationManager locationManager = (Android.Locations.LocationManager)CrossCurrentActivity.Current.Activity.GetSystemService(Context.LocationService);

            try
            {
                bool gpsEnabled = locationManager?.IsProviderEnabled(Android.Locations.LocationManager.GpsProvider) ?? false;
                bool networkEnabled = locationManager?.IsProviderEnabled(Android.Locations.LocationManager.NetworkProvider) ?? false;
                return gpsEnabled || networkEnabled;
            }
            catch (Java.Lang.Exception e)
            {
                MessageHelperImpl dh = new MessageHelperImpl();
                // A null negativeAction selects the first DisplayAlert overload, which shows only
                // the Ok button.
                dh.DisplayAlert("Info", e.Message, "Ok", null);
                return false;
            }
        }

        /// <summary>
        /// Same flow as RequestStoragePermission for AccessFineLocation alone.
        /// </summary>
        public async Task RequestLocationPermission(Action<bool, string> callback)
        {
            if (ContextCompat.CheckSelfPermission(CrossCurrentActivity.Current.Activity, Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
            {
                string[] permission = new string[] { Permission.AccessFineLocation };

                if (CrossCurrentActivity.Current.Activity.ShouldShowRequestPermissionRationale(Permission.AccessFineLocation))
                {
                    TaskCompletionSource<bool> taskCompletionSourceTryAgainDialog = new TaskCompletionSource<bool>();
                    MessageHelperImpl dh = new MessageHelperImpl();
                    dh.DisplayAlert("Info", Localize.GetString("permission_android_location_description"), "Ok", Localize.GetString("Cancel"), tryAgainSelected =>
                    {
                        taskCompletionSourceTryAgainDialog.SetResult(tryAgainSelected);
                    });

                    if (await taskCompletionSourceTryAgainDialog.Task)
                    {
                        (bool permissionGiven, string permissionResult) = await PerformRequestPermission(permission, PermissionLocationCode);
                        callback?.Invoke(permissionGiven, permissionResult);
                    }
                    else
                    {
                        callback?.Invoke(false, "denied");
                    }
                }
                else
                {
                    // request now
                    (bool permissionGiven, string permissionResult) = await PerformRequestPermission(permission, PermissionLocationCode);
                    callback?.Invoke(permissionGiven, permissionResult);
                }
            }
            else
            {
                callback?.Invoke(true, string.Empty);
            }
        }

        /// <summary>
        /// Returns false if there is no Bluetooth manager or adapter, and true only when the
        /// adapter is enabled and its state is On. The completion source already holds its result,
        /// so the await returns at once.
        /// </summary>
        public async Task<bool> CheckBluetoothEnabled()
        {
            var completionSource = new TaskCompletionSource<bool>();
            var manager = Application.Context.GetSystemService(Context.BluetoothService) as BluetoothManager;
            if (manager == null)
                return false;

            BluetoothAdapter adapter = manager.Adapter;
            if (adapter == null)
                return false;

            completionSource.SetResult(adapter != null
                       && adapter.IsEnabled
                       && adapter.State == Android.Bluetooth.State.On);

            return await completionSource.Task;
        }

        /// <summary>
        /// Any exception is logged and reported as false, as is a missing PowerManager.
        /// </summary>
        public bool CheckPowerSaveModeEnabled()
        {
            bool result = false;
            try
            {
                PowerManager powerManager = (PowerManager)Application.Context.GetSystemService(Context.PowerService);
                result = powerManager?.IsPowerSaveMode ?? false;
            }
            catch (System.Exception e)
            {
                Logger.WriteLine(e.Message);
            }

            return result;
        }

        /// <summary>
        /// Issues the request, then replaces MainActivity's completion source before yielding.
        /// MainActivity's permission-result handling must complete that source, or the await does
        /// not finish. Any other activity type gives (false, "Error while casting activity").
        /// </summary>
        private static async Task<(bool perimssionGiven, string permissionResult)> PerformRequestPermission(string[] permission, int requestCode)
        {
            CrossCurrentActivity.Current.Activity.RequestPermissions(permission, requestCode);
            if (CrossCurrentActivity.Current.Activity is MainActivity mainActivity)
            {
                mainActivity.PermissionRequestResultTaskCompletionSource = new TaskCompletionSource<(bool perimssionGiven, string permissionResult)>();
                return await mainActivity.PermissionRequestResultTaskCompletionSource.Task;
            }
            else
            {
                return (false, "Error while casting activity");
            }
        }
    }
}
