// Stand-in for the missing MainActivity: registers the platform stand-ins and starts quaveTix.SAM.
using System;
using System.Linq;
using System.Threading.Tasks;
using LocalizationPortableLib;
using quaveTix.Core;
using quaveTix.Interfaces;
using quaveTix.Interfaces.Beacon;
using Xamarin.Forms;

namespace quaveTix.AndroidHost
{
    public static class Host
    {
        public static SAM App { get; private set; }

        /// <summary>
        /// Registers a stand-in for every platform interface the shared code resolves.
        /// </summary>
        public static void Register()
        {
            HostPlatform.Init();
            DependencyService.Register<ILocalize, HostLocalize>();
            DependencyService.Register<IMessageHelper, HostMessageHelper>();
            DependencyService.Register<IDeviceInformation, HostDeviceInformation>();
            DependencyService.Register<IScreenSizeHelper, HostScreenSize>();
            DependencyService.Register<IDeviceOrientation, HostDevice>();
            DependencyService.Register<IBluetoothHelper, HostDevice>();
            DependencyService.Register<IFinishApp, HostDevice>();
            DependencyService.Register<IStatusBarHelper, HostDevice>();
            DependencyService.Register<IKeyboardHelper, HostDevice>();
            DependencyService.Register<IToolbarItemBadgeHelper, HostDevice>();
            DependencyService.Register<IMdmSettingsManager, HostDevice>();
            DependencyService.Register<ICamera, HostFiles>();
            DependencyService.Register<IFilePicker, HostFiles>();
            DependencyService.Register<IImageFileHelper, HostFiles>();
            DependencyService.Register<IHandleFileIntent, HostFiles>();
            DependencyService.Register<IPermissionHelper, HostFiles>();
            DependencyService.Register<IResourceHelper, HostImages>();
            DependencyService.Register<IScreenshot, HostImages>();
            DependencyService.Register<IDatePickerDialog, HostInput>();
            DependencyService.Register<IInputPopupDialog, HostInput>();
            DependencyService.Register<IBeaconLocator, HostBeaconLocator>();
        }

        /// <summary>
        /// Creates the app on the main thread and raises its start, as MainActivity does.
        /// </summary>
        public static SAM Start()
        {
            Register();
            Dialogs.SubscribePageDialogs();
            // A page shown while the user waits appears then, as the Android platform sends it.
            HostPlatform.MainLoop.Idle = Commands.UpdateLifecycle;
            HostPlatform.MainLoop.InvokeAsync(() =>
            {
                App = new SAM();
                HostNavigation.Attach(App);
                App.SendStart();
                Commands.UpdateLifecycle();
                return Task.CompletedTask;
            }).Wait();
            HostPlatform.MainLoop.WaitIdle();
            return App;
        }

        /// <summary>
        /// Closes the app as Android does (sleep) and starts a new one on the same data.
        /// </summary>
        public static SAM Restart()
        {
            Run("sleep");
            HostPlatform.MainLoop.InvokeAsync(() =>
            {
                // A new process starts in the foreground: the static flag the sleep set goes back
                // to its initial value.
                SAM.AppWasInBackground = false;
                App = new SAM();
                HostNavigation.Attach(App);
                App.SendStart();
                Commands.UpdateLifecycle();
                return Task.CompletedTask;
            }).Wait();
            HostPlatform.MainLoop.WaitIdle();
            return App;
        }

        /// <summary>
        /// Runs a typed command on the main thread, waits until the app is idle and returns what
        /// the screen shows.
        /// </summary>
        public static string Run(string line)
        {
            string message = null;
            HostPlatform.MainLoop.InvokeAsync(async () => message = await Commands.Run(line)).Wait();
            HostPlatform.MainLoop.WaitIdle();
            HostPlatform.MainLoop.InvokeAsync(() =>
            {
                Commands.UpdateLifecycle();
                return Task.CompletedTask;
            }).Wait();
            HostPlatform.MainLoop.WaitIdle();
            return (message == null ? "" : "! " + message + "\n") + Show();
        }

        public static string Show()
        {
            string text = null;
            HostPlatform.MainLoop.InvokeAsync(() =>
            {
                Commands.UpdateLifecycle();
                text = Screen.Render(Screen.CurrentPage) + Dialogs.Render();
                return Task.CompletedTask;
            }).Wait();
            return text;
        }
    }
}
