/*
 * Tests the settings page and the About page, both reached from the flyout menu. The J44 test
 * turns on the entry limit, date sort and crash reports. It then compares the dashboard rows by
 * module with the chronological rows and reads the values back from the settings page. Finally it
 * switches all three off again for the tests that follow.
 */
using System.Collections.Generic;
using System.Linq;
using quaveTix.AndroidHost;
using quaveTix.Core;
using quaveTix.Manager.data;
using Xunit;

namespace quaveTix.Tests
{
    /// <summary>The user settings and the About page with the licences, both from the flyout menu.</summary>
    [Collection("app")]
    public class SettingsTests
    {
        private readonly AppFixture _app;

        public SettingsTests(AppFixture app)
        {
            _app = app;
            _app.Reset();
        }

        /// <summary>
        /// Keeps only list rows, meaning trimmed lines that start with "[" and a digit and contain
        /// "] ", such as "[0] Title | rest".
        /// </summary>
        private static List<string> Rows(string screen) =>
            screen.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("[") && l.Contains("] ") && char.IsDigit(l[1])).ToList();

        /// <summary>
        /// Logs in as the regular test user and opens the named flyout entry.
        /// </summary>
        private void OpenFromMenu(string row)
        {
            _app.LoginToDashboard("jdoe", "Welcome1!", "Jane Doe");
            _app.Run("tap menu");
            _app.Run("tap " + row);
        }

        /// <summary>
        /// J44: the date sort waits for the entry limit; with one entry per kind, the dashboard and its
        /// chronological view show one entry of each kind, and the settings are read back.
        /// </summary>
        [Fact]
        public void J44_EntryLimitAndDateSortShapeTheChronologicalDashboard()
        {
            OpenFromMenu("Settings");
            var screen = _app.WaitFor("Send crash reports");
            Assert.Contains("Change password", screen); // jdoe has urUsrChPass
            // Date sort starts disabled, and the reply to tapping it says so; it is enabled only
            // after the limit is on.
            Assert.Contains("disabled: ", _app.Run("tap switch By date (Descending)"));
            _app.Run("tap switch Limit the number of entries");
            _app.Run("type Count 1");
            _app.Run("enter");
            _app.Run("tap switch By date (Descending)");
            _app.Run("tap switch Send crash reports");
            // Turning on crash reports is read back through the device info.
            Assert.True(DeviceInfoManager.GetDeviceInfo().azureEnabled);
            _app.Run("back");
            _app.WaitFor("ModulePage");
            _app.Run("wait 3");
            // One entry of each kind; the chronological view shows the same entries.
            var byModule = Rows(_app.WaitFor("[x] By module"));
            // The kind is the text between "]" and the first "|", so "[0] Kind | rest" gives
            // "Kind".
            var kinds = byModule.Select(r => r.Split('|')[0].Substring(r.IndexOf(']') + 1).Trim()).ToList();
            Assert.True(kinds.Count > 1);
            // No kind repeats, which is what a limit of one entry per kind yields.
            Assert.Equal(kinds.Distinct().Count(), kinds.Count);
            // Dialogs opened by the dashboard are closed with their first button before the view
            // is switched.
            while (Dialogs.Open.Any())
                _app.Run("answer " + Dialogs.Open.Last().Buttons.First());
            var byDate = Rows(_app.Run("tap By date"));
            // By-module rows drop everything up to the first "|" and by-date rows drop their "[n]"
            // prefix. What remains must match once both are sorted.
            Assert.Equal(byModule.Select(r => r.Substring(r.IndexOf('|') + 1).Trim()).OrderBy(r => r),
                byDate.Select(r => r.Substring(r.IndexOf(']') + 1).Trim()).OrderBy(r => r));
            _app.Run("tap menu");
            _app.Run("tap Settings");
            screen = _app.WaitFor("Send crash reports");
            var lines = screen.Split('\n').Select(l => l.Trim()).ToList();
            // Each setting's value is the line right after its label.
            Assert.Equal("[entry] 1", lines[lines.IndexOf("Count") + 1]);
            Assert.Equal("[switch] on", lines[lines.IndexOf("By date (Descending)") + 1]);
            Assert.Equal("[switch] on", lines[lines.IndexOf("Send crash reports") + 1]);
            // The date sort goes off first, while the limit that enabled it is still on.
            _app.Run("tap switch By date (Descending)");
            _app.Run("tap switch Limit the number of entries");
            _app.Run("tap switch Send crash reports");
            Assert.False(DashboardSettingsManager.Get().DashboardDateSortDescending);
            _app.Logout();
        }

        [Fact]
        public void J45_AboutShowsTheVersionAndOpensTheLicences()
        {
            OpenFromMenu("About");
            var screen = _app.WaitFor("AboutPage");
            Assert.Contains("Build", screen);
            Assert.Contains("Imprint", screen);
            _app.Run("tap label_legal");
            screen = _app.WaitFor("LicensePage");
            Assert.Contains("Newtonsoft.Json MIT License", screen);
            _app.Run("back");
            _app.WaitFor("AboutPage");
            _app.Logout();
        }
    }
}
