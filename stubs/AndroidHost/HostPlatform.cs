// Stand-in for Xamarin.Forms' Android platform (Forms.Init in the missing MainActivity): plain
// platform services for a console host, a main-thread loop, timers, named sizes and the
// application properties saved in the data folder. Nothing is rendered.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace quaveTix.AndroidHost
{
    /// <summary>
    /// The main thread: one thread that runs the queued actions in order.
    /// </summary>
    public class MainLoop
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private int _busy;

        public MainLoop()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == _thread;

        /// <summary>
        /// Runs on the main thread each time its queue runs empty, as the platform's own work does
        /// between the app's (the pages shown meanwhile appear then, whatever the user is doing).
        /// </summary>
        public Action Idle { get; set; }

        public void Post(Action action)
        {
            Interlocked.Increment(ref _busy);
            _queue.Add(action);
        }

        /// <summary>
        /// Runs the action on the main thread and waits for it, and for the task it returns.
        /// </summary>
        public Task InvokeAsync(Func<Task> action)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async () =>
            {
                try
                {
                    await action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        /// <summary>
        /// Waits until the queue has stayed empty for the given quiet time.
        /// </summary>
        public void WaitIdle(int quietMilliseconds = 200, int timeoutMilliseconds = 30000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMilliseconds);
            var quietSince = DateTime.Now;
            while (DateTime.Now < end)
            {
                if (Volatile.Read(ref _busy) > 0)
                    quietSince = DateTime.Now;
                else if ((DateTime.Now - quietSince).TotalMilliseconds >= quietMilliseconds)
                    return;
                Thread.Sleep(20);
            }
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new MainLoopContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                    if (_queue.Count == 0)
                        Idle?.Invoke();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[main] " + e);
                }
                finally
                {
                    Interlocked.Decrement(ref _busy);
                }
            }
        }

        private class MainLoopContext : SynchronizationContext
        {
            private readonly MainLoop _loop;

            public MainLoopContext(MainLoop loop)
            {
                _loop = loop;
            }

            public override void Post(SendOrPostCallback d, object state) => _loop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_loop.IsMainThread)
                    d(state);
                else
                    _loop.InvokeAsync(() => { d(state); return Task.CompletedTask; }).Wait();
            }
        }
    }

    public class HostPlatformServices : IPlatformServices
    {
        private readonly MainLoop _loop;

        public HostPlatformServices(MainLoop loop)
        {
            _loop = loop;
        }

        public bool IsInvokeRequired => !_loop.IsMainThread;

        /// <summary>
        /// The theme is fixed at light here, while Android reports the dark or light mode set on
        /// the device.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _loop.Post(action);

        public Ticker CreateTicker() => new HostTicker(_loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public string GetMD5Hash(string input) => GetHash(input);

        // The sizes of Android's named text sizes, in device-independent units.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default here, while Android looks the name up among its system
        /// colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var bytes = await client.GetByteArrayAsync(uri);
                return new MemoryStream(bytes);
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new HostStorage();

        /// <summary>
        /// The address is only printed; Android starts an activity that opens it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[open] " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _loop.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// Every view measures as zero size here, while Android measures the native control under
        /// the given constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(0, 0));

        private class HostTicker : Ticker
        {
            private readonly MainLoop _loop;
            private Timer _timer;

            public HostTicker(MainLoop loop)
            {
                _loop = loop;
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }

            protected override void EnableTimer()
            {
                _timer = new Timer(_ => _loop.Post(() => SendSignals()), null, 16, 16);
            }
        }
    }

    /// <summary>
    /// Files of the app's isolated storage, kept in the data folder.
    /// </summary>
    public class HostStorage : IIsolatedStorageFile
    {
        private static string Root => Xamarin.Essentials.FileSystem.AppDataDirectory;

        private static string Full(string path) => Path.Combine(Root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
            Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(File.Open(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
    }

    /// <summary>
    /// Application.Current.Properties, saved as JSON in the data folder.
    /// </summary>
    public class HostDeserializer : IDeserializer
    {
        private static string FilePath => Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = null;
            if (File.Exists(FilePath))
                properties = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath));
            return Task.FromResult(properties ?? new Dictionary<string, object>());
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }

    public class HostSystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// The dictionary is empty here, while Android fills it with the Device.Styles text styles,
        /// so those keys have no value in this host.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public static class HostPlatform
    {
        public static MainLoop MainLoop { get; private set; }

        /// <summary>
        /// What Forms.Init does on Android: platform services, idiom and the internal services.
        /// </summary>
        public static void Init()
        {
            if (MainLoop != null)
                return;
            MainLoop = new MainLoop();
            Device.PlatformServices = new HostPlatformServices(MainLoop);
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new HostDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
            DependencyService.Register<IDeserializer, HostDeserializer>();
        }

        private class HostDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// The screen is fixed at 1080 by 1920 pixels at scale 3, while Android reads these
            /// from the device's display.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }
    }
}
