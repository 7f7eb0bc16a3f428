using System;
using System.IO;
using System.Linq;
using System.Threading;
using quaveTix;
using quaveTix.AndroidHost;
using Xunit;

namespace quaveTix.Tests
{
    /// <summary>
    /// The app started once in the console host, against the server stand-in that .ci/run starts
    /// (QUAVETIX_SERVER, default http://127.0.0.1). Tests of this collection run one after the
    /// other and drive it with the host's typed commands.
    /// </summary>
    public class AppFixture
    {
        public static string ServerUrl => Environment.GetEnvironmentVariable("QUAVETIX_SERVER") ?? "http://127.0.0.1";

        /// <summary>
        /// What the server stand-in stored: state.json in its QUAVETIX_SERVER_DATA (.ci/run exports
        /// it), else in stubs/Server/.state.
        /// </summary>
        public static Newtonsoft.Json.Linq.JObject ServerState() => Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(
            Environment.GetEnvironmentVariable("QUAVETIX_SERVER_DATA") ?? Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Server/.state"), "state.json")));

        public AppFixture()
        {
            var data = Path.Combine(Path.GetTempPath(), "quaveTix-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("QUAVETIX_DATA", data);
            Host.Start();
        }

        public string Run(string line) => Host.Run(line);

        /// <summary>
        /// Before each test: no dialog open, nobody logged in, the app started anew on the login
        /// method page, whatever the test before left.
        /// </summary>
        public void Reset()
        {
            // A flow the test before left running may still change pages; the reset is repeated
            // until the login method page stays.
            for (var attempt = 0; attempt < 3; attempt++)
            {
                ResetOnce();
                WaitFor("LoginMethodSelectionPage");
                Thread.Sleep(1500);
                if (Host.Show().Contains("LoginMethodSelectionPage"))
                    return;
            }
        }

        private void ResetOnce()
        {
            foreach (var dialog in Dialogs.Open)
                Dialogs.Close(dialog);
            HostPlatform.MainLoop.InvokeAsync(() =>
            {
                SAM.Logout(false);
                SAM.ClearUserData();
                return System.Threading.Tasks.Task.CompletedTask;
            }).Wait();
            HostPlatform.MainLoop.WaitIdle();
            Host.Restart();
            // A page a test before left on the way (a late push of its flow) goes too.
            HostPlatform.MainLoop.InvokeAsync(async () =>
            {
                var navigation = Xamarin.Forms.Application.Current.MainPage.Navigation;
                while (navigation.ModalStack.Count > 0)
                    await navigation.PopModalAsync(false);
                if (navigation.NavigationStack.Count > 1)
                    await navigation.PopToRootAsync(false);
            }).Wait();
        }

        /// <summary>Waits until the screen shows the text, and returns the screen.</summary>
        public string WaitFor(string text, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            string screen;
            do
            {
                screen = Host.Show();
                if (screen.Contains(text))
                    return screen;
                Thread.Sleep(200);
            }
            while (DateTime.Now < end);
            throw new Xunit.Sdk.XunitException("'" + text + "' did not appear on:\n" + screen);
        }

        /// <summary>From the login method page: the manual login with URL, user and password.</summary>
        public string Login(string user, string password, string url = null)
        {
            Run("tap uiTestLoginFrameManualLogin");
            Run("type uiTestUrlEntry " + (url ?? ServerUrl));
            Run("tap uiTestCheckUrlBtn");
            WaitFor("uiTestUserNameEntry");
            Run("type uiTestUserNameEntry " + user);
            Run("type uiTestPasswordEntry " + password);
            return Run("tap uiTestPerformLoginBtn");
        }

        /// <summary>
        /// Logs in and waits for the dashboard to show the text and to have loaded (its rows, or
        /// its empty view); its bottom bar waits a moment longer. The dialogs it opens (the
        /// new-tasks notice while the server has open tasks) are answered with their first button.
        /// </summary>
        public void LoginToDashboard(string user, string password, string shown)
        {
            Login(user, password);
            for (var i = 0; i < 100 && !WaitFor(shown, 40).Contains("[0]") && !Host.Show().Contains("Nothing to do right now."); i++)
                Thread.Sleep(200);
            Run("wait 3");
            while (Dialogs.Open.Any())
                Run("answer " + Dialogs.Open.Last().Buttons.First());
        }

        /// <summary>
        /// Answers every open dialog with its first button, then logs out from the menu. A dialog
        /// that opens on the way (a late new-tasks notice) takes the taps, so it is answered too.
        /// </summary>
        public void Logout()
        {
            string screen;
            do
            {
                while (Dialogs.Open.Any())
                    Run("answer " + Dialogs.Open.Last().Buttons.FirstOrDefault());
                if (!Host.Show().Contains("== MainMenu"))
                    Run("tap menu");
                screen = Run("tap Log out");
            }
            while (screen.Contains("a dialog is open"));
            Run("answer " + Dialogs.Open.Last().Buttons.First());
            WaitFor("LoginMethodSelectionPage");
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
