using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using quaveTix.AndroidHost;
using quaveTix.Core;
using quaveTix.Models.Measures;
using quaveTix.UI;
using quaveTix.UI.Models;
using Xunit;

namespace quaveTix.Tests
{
    /// <summary>
    /// Measures (J13–J16) against the server stand-in: create, the dashboards they show on, record
    /// execution and control, statistics and overview, the offline queue and the server's refusals.
    /// </summary>
    [Collection("app")]
    public class MeasureTests
    {
        private readonly AppFixture _app;

        public MeasureTests(AppFixture app)
        {
            _app = app;
            _app.Reset();
        }

        private void LoginJaneDoe()
        {
            ModulePage.GotRemoteData = false;
            _app.LoginToDashboard("jdoe", "Welcome1!", "Mark the escape route in the warehouse");
        }

        /// <summary>
        /// Logs out and clears ModulePage.GotRemoteData, which a logout leaves set, so that the
        /// next login in this app run downloads its dashboard.
        /// </summary>
        private void Logout()
        {
            _app.Logout();
            ModulePage.GotRemoteData = false;
        }

        /// <summary>From the dashboard: quick start, create measure.</summary>
        private void OpenNewMeasure()
        {
            _app.Run("tap ic_art_schnelluebersicht_white");
            _app.WaitFor("Create measure");
            _app.Run("answer Create measure");
            _app.WaitFor("ID: 0");
        }

        /// <summary>
        /// From the dashboard: quick start, create measure, a title, a responsible person ("Last, First")
        /// and a target date, save.
        /// </summary>
        private void CreateMeasure(string title, string responsible = null, string targetDate = null)
        {
            OpenNewMeasure();
            _app.Run("tap Title *");
            _app.WaitFor("#editor");
            _app.Run("type editor " + title);
            _app.Run("tap OK");
            _app.WaitFor(title);
            if (responsible != null)
            {
                _app.Run("tap Responsible");
                _app.Run("type _customSearchBarEntry " + responsible.Split(',')[0]);
                _app.Run("enter");
                _app.WaitFor("[0] " + responsible);
                _app.Run("tap " + responsible);
            }
            if (targetDate != null)
                _app.Run("type \"Target date *\" " + targetDate);
            _app.Run("tap ic_check_white_24dp");
        }

        /// <summary>On the open measure: progress 100, the comment (if any), save the execution only, confirm the upload.</summary>
        private void RecordExecution(string comment)
        {
            _app.Run("tap Progress *");
            _app.Run("tap 20");
            _app.WaitFor("Result OK");
            if (comment != null)
            {
                _app.Run("tap Comment");
                _app.WaitFor("#editor");
                _app.Run("type editor " + comment);
                _app.Run("tap OK");
            }
            _app.Run("tap ic_check_white_24dp");
            _app.WaitFor("Execution only");
            _app.Run("answer Execution only");
            _app.WaitFor("Upload successful.");
            _app.Run("answer OK");
        }

        /// <summary>The server ids of the user's measures with this title (a fresh download).</summary>
        private static List<string> ServerMeasureIds(string title) =>
            MeasureManager.Instance.GetMeasures(0, 50, new List<ListFilterItem> { ListFilterItem.CreateFilterItem("title", "string", title) })
                .GetAwaiter().GetResult();

        /// <summary>
        /// J14 and J13: a measure Jane Doe creates with Alex Admin responsible is on his dashboard
        /// at his next login, and leaves it once he records it done.
        /// </summary>
        [Fact]
        public void J13_MeasureCreatedForAnotherUserIsOnHisDashboardUntilDone()
        {
            var title = "Secure the loose handrail " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var target = DateTime.Today.AddDays(10).ToString("yyyy-MM-dd");
            LoginJaneDoe();
            CreateMeasure(title, "Admin, Alex", target);
            _app.WaitFor("Upload successful.");
            _app.Run("answer OK");
            _app.WaitFor("ModulePage");
            var id = Assert.Single(ServerMeasureIds(title));
            Assert.StartsWith(target, MeasureManager.Instance.GetById(int.Parse(id)).GetAwaiter().GetResult().dateTarget);
            Logout();

            _app.LoginToDashboard("admin", "Admin#2025", title);
            _app.Run("tap " + title);
            _app.WaitFor("Progress *");
            RecordExecution(null);
            _app.WaitFor("ModulePage");
            _app.WaitFor("Check the first-aid kits");
            var end = DateTime.Now.AddSeconds(20);
            while (_app.Run("show").Contains(title) && DateTime.Now < end)
                System.Threading.Thread.Sleep(500);
            Assert.DoesNotContain(title, _app.Run("show"));
            Logout();
        }

        [Fact]
        public void J15_RecordExecutionOfADashboardMeasureKeepsItOnTheServer()
        {
            LoginJaneDoe();
            _app.Run("tap Mark the escape route in the warehouse");
            _app.WaitFor("ID: 502");
            RecordExecution("Escape route marked");

            // The dashboard is downloaded again and opens the measure as the server keeps it.
            _app.WaitFor("ModulePage");
            _app.Run("wait 3");
            _app.Run("tap Mark the escape route in the warehouse");
            var screen = _app.WaitFor("Escape route marked");
            Assert.Contains("100", screen);
            _app.Run("back");
            Logout();
        }

        [Fact]
        public void J16_MeasurePastItsTargetDateIsCountedAndListedOverdue()
        {
            ModulePage.GotRemoteData = false;
            _app.Login("admin", "Admin#2025");
            _app.WaitFor("Check the first-aid kits");
            _app.Run("wait 2");
            _app.Run("tap ic_view_module_white_24dp");
            _app.WaitFor("Measure overview");
            _app.Run("tap Measure overview");
            _app.WaitFor("MeasureStatisticsPage");
            Func<string, string> tile = name => "tap " + _app.WaitFor(name).Split('\n').First(l => l.Contains(name)).Trim();
            _app.Run(tile(" Done"));
            // Opening the Declined tile closes the Done tile: one tile shows its role buttons.
            Assert.Equal(1, Regex.Matches(_app.Run(tile(" Declined")), "#measureStatisticResponsible").Count);
            _app.Run(tile(" Overdue"));
            _app.Run("tap measureStatisticControl");
            _app.WaitFor("MeasureOverviewPage");
            // 502's data say Open, but its target date has passed.
            var row = _app.WaitFor("Mark the escape route in the warehouse").Split('\n').First(l => l.Contains("Mark the escape route"));
            Assert.Contains("Status: | Overdue", row);
            _app.Run("tap Mark the escape route in the warehouse");
            _app.WaitFor("ID: 502");
            _app.Run("back");
            _app.Run("back");
            _app.Run("back");
            Logout();
        }

        /// <summary>
        /// The shared rule of SEContentPage: a mandatory field left empty is reported once through
        /// IMessageHelper, and the page neither saves nor sends.
        /// </summary>
        [Fact]
        public void MeasureWithoutItsMandatoryTitleIsReportedAndNotSaved()
        {
            LoginJaneDoe();
            OpenNewMeasure();
            lock (HostMessageHelper.Toasts)
                HostMessageHelper.Toasts.Clear();
            _app.Run("tap ic_check_white_24dp");
            _app.Run("wait 2");
            lock (HostMessageHelper.Toasts)
                Assert.Equal(new[] { "Please fill in all required fields." }, HostMessageHelper.Toasts);
            Assert.Contains("MeasurePage", _app.Run("show"));
            Assert.Empty(Dialogs.Open);
            _app.Run("back");
            Logout();
        }

        /// <summary>
        /// J10: a measure saved while offline goes to the queue; the menu's queue page lists it,
        /// and its upload sends the measure to the server.
        /// </summary>
        [Fact]
        public void J10_MeasureSavedOfflineIsUploadedFromTheQueuePage()
        {
            var title = "Check the emergency lighting " + Guid.NewGuid().ToString("N").Substring(0, 6);
            LoginJaneDoe();
            QueueManager.SetForcedOfflineMode(true);
            try
            {
                CreateMeasure(title);
                _app.WaitFor("Added to the queue.");
                _app.Run("answer OK");
                _app.WaitFor("ModulePage");
                _app.Run("wait 2");
            }
            finally
            {
                QueueManager.SetForcedOfflineMode(false);
            }

            Assert.Empty(ServerMeasureIds(title));
            _app.Run("tap menu");
            _app.Run("tap Queue");
            Assert.Contains(title, _app.WaitFor("Do you want to upload them now"));
            _app.Run("answer Upload");
            var end = DateTime.Now.AddSeconds(20);
            while (QueueManager.GetNotUploadedQueueItems().Any() && DateTime.Now < end)
                System.Threading.Thread.Sleep(200);
            Assert.Single(ServerMeasureIds(title));
            _app.Run("back");
            Logout();
        }

        [Fact]
        public void ServerRefusesUnknownDoneOrForbiddenChanges()
        {
            LoginJaneDoe();
            var manager = MeasureManager.Instance;

            // Unknown id, missing title.
            Assert.False(manager.Update("", MeasureManager.ACTION_SAVE, new RMeasureDetail { id = 99999, title = "Nothing" }).GetAwaiter().GetResult().Success);
            Assert.False(manager.Update("", MeasureManager.ACTION_CREATE, new RMeasureDetail { title = " " }).GetAwaiter().GetResult().Success);

            // 504 is done and controlled; jdoe lacks urDeleteMeasure.
            var done = manager.GetById(504).GetAwaiter().GetResult();
            Assert.Equal("DONE", done.status);
            Assert.False(manager.Update(done.ObjectId, MeasureManager.ACTION_SAVE).GetAwaiter().GetResult().Success);
            Assert.False(manager.Update(done.ObjectId, MeasureManager.ACTION_REMOVE).GetAwaiter().GetResult().Success);
            Assert.NotNull(manager.GetById(504).GetAwaiter().GetResult());
            Logout();
        }
    }
}
