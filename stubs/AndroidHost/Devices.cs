// Stand-ins for the Android implementations of the app's platform interfaces
// (DependencyService), for a console host: no camera, sensors, keyboard or file chooser exist
// here, so each one does the plain thing or takes what the user types (`file`, `beacon`).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.HelperModel;
using quaveTix.Interfaces;
using quaveTix.Interfaces.Beacon;
using quaveTix.UI.Helper;
using SkiaSharp;
using Xamarin.Forms;

namespace quaveTix.AndroidHost
{
    public class HostLocalize : ILocalize
    {
        /// <summary>
        /// A fixed en-US culture, whatever the machine's settings, where a device reports the
        /// phone's language; SetLocale does nothing.
        /// </summary>
        public CultureInfo GetCurrentCultureInfo() => new CultureInfo("en-US");

        public void SetLocale()
        {
        }

        public bool ShouldCheckLanguageChanged() => false;
    }

    public class HostDeviceInformation : IDeviceInformation
    {
        /// <summary>
        /// Every value here is fixed, where a device reads them from its build and hardware.
        /// </summary>
        public string GetSamBuildNo() => "9872";
        public string GetApiLevel() => "30";
        public string GetApiName() => "R";
        public string GetBuildManufacturer() => "console";
        public string GetDeviceModelName() => "AndroidHost";
        public string GetDeviceModelFullName() => "quaveTix console host";
        public string GetDeviceModelCode() => "host";
        public bool IsIphoneX() => false;
        public bool IsTablet() => false;
        public bool HasNotch() => false;
    }

    public class HostScreenSize : IScreenSizeHelper
    {
        public int GetDisplayWidthPx() => 1080;
        public int GetDisplayHeightPx() => 1920;
        public int GetDisplayWidthDp() => 360;
        public int GetDisplayHeightDp() => 640;
    }

    public class HostDevice : IDeviceOrientation, IBluetoothHelper, IFinishApp, IStatusBarHelper, IKeyboardHelper,
        IToolbarItemBadgeHelper, IMdmSettingsManager
    {
        public static readonly Dictionary<ToolbarItem, string> Badges = new Dictionary<ToolbarItem, string>();

        public event EventHandler KeyboardIsShown;
        public event EventHandler KeyboardIsHidden;
        public event EventHandler MdmSettingsChecked;

        public void SetLandscape() => Console.WriteLine("[orientation] landscape");
        public void SetPortrait() => Console.WriteLine("[orientation] portrait");
        public void SetDefault() => Console.WriteLine("[orientation] default");
        public bool CheckBluetoothAvailability() => true;
        public void FinishApp() => Environment.Exit(0);
        public void SetStatusBarVisibility(bool visible)
        {
        }

        /// <summary>
        /// No keyboard exists, so hiding does nothing and this class never raises KeyboardIsShown
        /// or KeyboardIsHidden.
        /// </summary>
        public void HideKeyboard()
        {
        }

        public bool IsCurrentlyShown() => false;
        public float GetHeight() => 0;
        public void SetInputMethodManagerMethod(int type)
        {
        }

        /// <summary>
        /// The badge is only recorded in the static Badges map, under a lock; the page and colours
        /// are ignored and nothing is drawn.
        /// </summary>
        public void SetBadgeText(Page page, ToolbarItem item, string value, Color backgroundColor, Color textColor)
        {
            if (item == null)
                return;
            lock (Badges)
                Badges[item] = value;
        }

        // No device management here: the check ends at once without settings.
        public void OnMdmSettingsChecked() => MdmSettingsChecked?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The camera and the file chooser: both hand on the file the user names with `file <path>`.
    /// </summary>
    public class HostFiles : ICamera, IFilePicker, IImageFileHelper, IHandleFileIntent, IPermissionHelper
    {
        /// <summary>
        /// Only one request waits at a time: a new camera or picker call replaces it, so `file`
        /// completes only the latest.
        /// </summary>
        private static TaskCompletionSource<FileInfoHolder> _waiting;

        public event EventHandler<string> ErrorOccured;

        public static bool Waiting => _waiting != null;

        /// <summary>
        /// The `file` command: the photo taken or the file picked.
        /// </summary>
        public static bool Deliver(string path)
        {
            var waiting = _waiting;
            if (waiting == null)
                return false;
            _waiting = null;
            // An empty or missing path completes the request with null rather than failing.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                waiting.TrySetResult(null);
                return true;
            }
            var extension = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
            waiting.TrySetResult(new FileInfoHolder
            {
                Data = File.ReadAllBytes(path),
                FileName = Path.GetFileName(path),
                Extension = extension,
                MimeType = MimeTypeHelper.GetMimeType("." + extension)
            });
            return true;
        }

        private static Task<FileInfoHolder> Wait(string what)
        {
            Console.WriteLine("[" + what + "] waiting for `file <path>`");
            _waiting = new TaskCompletionSource<FileInfoHolder>();
            return _waiting.Task;
        }

        public bool CameraAvailable() => true;
        public Task<FileInfoHolder> TakePhoto() => Wait("camera");
        public Task<FileInfoHolder> GetImageStreamAsync() => Wait("gallery");
        public Task<FileInfoHolder> GetFileStreamAsync() => Wait("files");

        public Size GetFileSize(string path)
        {
            using (var codec = SKCodec.Create(path))
                return codec == null ? new Size(0, 0) : new Size(codec.Info.Width, codec.Info.Height);
        }

        public byte[] ResizeImage(string path, float width, float height)
        {
            using (var bitmap = SKBitmap.Decode(path))
            using (var resized = bitmap.Resize(new SKImageInfo((int)width, (int)height), SKFilterQuality.Medium))
            using (var image = SKImage.FromBitmap(resized))
                return image.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
        }

        public void OpenExternalAppByMimeType(string mimeType, string filePath) =>
            Console.WriteLine("[open] " + filePath + " (" + mimeType + ")");

        public void OnErrorOccured(string errorMsg) => ErrorOccured?.Invoke(this, errorMsg);

        /// <summary>
        /// Permissions are granted at once: the callback runs synchronously with true and no
        /// message.
        /// </summary>
        public Task RequestStoragePermission(Action<bool, string> callback)
        {
            callback(true, null);
            return Task.CompletedTask;
        }

        public Task RequestCameraPermission(Func<bool, string, Task> callback) => callback(true, null);

        public Task RequestLocationPermission(Action<bool, string> callback)
        {
            callback(true, null);
            return Task.CompletedTask;
        }

        public bool CheckLocationServiceEnabled() => true;
        public Task<bool> CheckBluetoothEnabled() => Task.FromResult(true);
        public bool CheckPowerSaveModeEnabled() => false;
    }

    /// <summary>
    /// Images by resource name and screenshots: no drawables exist here, so both are blank.
    /// </summary>
    public class HostImages : IResourceHelper, IScreenshot
    {
        private static byte[] Blank(int width, int height)
        {
            using (var bitmap = new SKBitmap(width, height))
            {
                bitmap.Erase(SKColors.White);
                using (var image = SKImage.FromBitmap(bitmap))
                    return image.Encode(SKEncodedImageFormat.Png, 100).ToArray();
            }
        }

        public Task<byte[]> GetResourceImageAsync(string resourceName) => Task.FromResult(GetResourceImage(resourceName));
        /// <summary>
        /// The resource name is ignored: every image is a 1x1 white PNG, and a screenshot is a
        /// white 360x640 PNG.
        /// </summary>
        public byte[] GetResourceImage(string resourceName) => Blank(1, 1);
        public Task<byte[]> CaptureAsync() => Task.FromResult(Blank(360, 640));
    }

    /// <summary>
    /// Date and text input dialogs, answered with `answer <value>`.
    /// </summary>
    public class HostInput : IDatePickerDialog, IInputPopupDialog
    {
        public void ShowDatePicker(int year, int monthOfYear, int dayOfMonth, Action<DateTime> dateSelected,
            bool cancelable = true, Action dialogCanceled = null) =>
            ShowDate(year, monthOfYear, dayOfMonth, d => dateSelected(d), () => dialogCanceled?.Invoke());

        public void ShowDatePicker(int year, int monthOfYear, int dayOfMonth, Func<DateTime, Task> dateSelected,
            bool cancelable = true, Func<Task> dialogCanceled = null) =>
            ShowDate(year, monthOfYear, dayOfMonth, d => dateSelected(d), () => dialogCanceled?.Invoke());

        private static void ShowDate(int year, int month, int day, Action<DateTime> selected, Action canceled)
        {
            Dialogs.Show(new Dialog
            {
                Title = "Date",
                Message = new DateTime(year, month, day).ToString("yyyy-MM-dd") + " (answer yyyy-MM-dd or cancel)",
                OnAnswer = text =>
                {
                    // Any answer that isn't yyyy-MM-dd, `cancel` included, counts as cancelling;
                    // the cancelable flag is ignored.
                    if (DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        selected(date);
                    else
                        canceled();
                }
            });
        }

        public void ShowPopup(InputPopup arg)
        {
            var dialog = new Dialog { Title = arg.Title, Message = arg.Text, Buttons = arg.Buttons };
            dialog.OnAnswer = button => arg.OnInputPopupClosed(new InputPopup.InputPopupClosedArgs { Button = button, Text = dialog.Input });
            Dialogs.Show(dialog);
        }
    }

    /// <summary>
    /// The beacon scanner: reports the beacons the user names with `beacon <uuid> <major> <minor>`.
    /// </summary>
    public class HostBeaconLocator : IBeaconLocator
    {
        private static readonly List<IBeaconObserver> _observers = new List<IBeaconObserver>();
        private static readonly List<SamBeacon> _nearby = new List<SamBeacon>();
        private static bool _tracking = true;
        /// <summary>The locator whose search runs, until its last observer leaves.</summary>
        private static HostBeaconLocator _searching;

        /// <summary>A beacon comes near; a search that runs reports it, as a device's ranging does.</summary>
        public static void Add(SamBeacon beacon)
        {
            lock (_nearby)
                _nearby.Add(beacon);
            // Only the locator whose GetAvailableBeacons ran last reports, and only until its last
            // observer detaches.
            _searching?.Report();
        }

        public void Attach(IBeaconObserver observer)
        {
            lock (_observers)
                _observers.Add(observer);
        }

        public void Detach(IBeaconObserver observer)
        {
            lock (_observers)
            {
                _observers.Remove(observer);
                if (_observers.Count == 0)
                    _searching = null;
            }
        }

        public void FoundBeacons(IList<SamBeacon> scannedBeacons)
        {
            foreach (var observer in Observers())
                observer.UpdateBeaconScanResult(true, scannedBeacons);
        }

        public void NoBeaconsFound()
        {
            foreach (var observer in Observers())
                observer.UpdateBeaconScanResult(false, null);
        }

        public void ErrorOccured(string msg)
        {
            foreach (var observer in Observers())
                observer.UpdateBeaconScanResult(false, msg);
        }

        public void GetAvailableBeacons()
        {
            _searching = this;
            Report();
        }

        private void Report()
        {
            List<SamBeacon> found;
            lock (_nearby)
                found = new List<SamBeacon>(_nearby);
            // While tracking is stopped nothing is reported, but added beacons stay and appear in
            // the next report.
            if (!_tracking)
                return;
            if (found.Count > 0)
                FoundBeacons(found);
            else
                NoBeaconsFound();
        }

        public void ResumeTracking() => _tracking = true;
        public void StopTracking() => _tracking = false;

        private static List<IBeaconObserver> Observers()
        {
            lock (_observers)
                return new List<IBeaconObserver>(_observers);
        }
    }
}
