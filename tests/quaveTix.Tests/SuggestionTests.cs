/*
 * UI tests that drive the app through text commands on the shared fixture (tap, type, answer,
 * wait, show) and check the returned screen text. The constructor resets the app before every
 * test. Most tests log in and open a module, and three of them send a suggestion through
 * SendSuggestion, which can force QueueManager offline so the save lands in the upload queue. The
 * terminal-mode test changes device settings and clears them again in its finally block on the
 * host main loop.
 */
using System.Linq;
using System.Text.RegularExpressions;
using quaveTix.AndroidHost;
using quaveTix.Core;
using quaveTix.Manager.data;
using Xunit;

namespace quaveTix.Tests
{
    /// <summary>
    /// J29 (submit a suggestion), J30 (my suggestions) and J43 (terminal mode at a place) through
    /// the app's pages.
    /// </summary>
    [Collection("app")]
    public class SuggestionTests
    {
        /// <summary>
        /// The fixture instance is shared by every test class in the "app" collection, so app state
        /// carries over between tests unless reset.
        /// </summary>
        private readonly AppFixture _app;

        public SuggestionTests(AppFixture app)
        {
            _app = app;
            // xUnit builds a new instance of this class for each test, so this reset runs before
            // every single test.
            _app.Reset();
        }

        private void OpenModule(string entry)
        {
            _app.LoginToDashboard("jdoe", "Welcome1!", "Jane Doe");
            // The module icon opens the module list, and the entry is then picked by its visible
            // text.
            _app.Run("tap ic_view_module_white_24dp");
            _app.Run("tap " + entry);
        }

        /// <summary>
        /// Fills the new-suggestion form and answers the save dialog with the button; offline, the
        /// suggestion goes to the queue.
        /// </summary>
        private void SendSuggestion(string title, string button, bool offline = false)
        {
            OpenModule("New suggestion");
            // Offline mode is forced only after the page is opened, so the save is routed to the
            // queue instead of uploading.
            QueueManager.SetForcedOfflineMode(offline);
            _app.WaitFor("TerminalSuggestionPage", 30);
            // Each required field opens an editor: tap it, type the text, then confirm with OK.
            foreach (var (field, text) in new[] { ("Short description *", title), ("Current state *", "No rail."), ("Proposed solution *", "Fit a rail.") })
            {
                _app.Run("tap " + field);
                _app.Run("type editor " + text);
                _app.Run("tap OK");
            }
            _app.Run("tap Category *");
            _app.Run("tap Occupational safety");
            _app.Run("tap Place *");
            _app.WaitFor("Warehouse");
            _app.Run("tap 1/Warehouse");
            _app.Run("tap ContentViewOk");
            _app.Run("tap ic_check_white_24dp");
            _app.WaitFor("Save");
            _app.Run("answer " + button);
            // The confirmation text depends on the route: queued when offline, uploaded otherwise.
            _app.WaitFor(offline ? "Added to the queue." : "Upload successful.", 30);
            _app.Run("answer Ok");
            // Online mode is restored before returning, so the tests' later steps run online.
            QueueManager.SetForcedOfflineMode(false);
            _app.WaitFor("ModulePage", 30);
            // The dashboard loads again after an upload.
            _app.Run("wait 4");
        }

        [Fact]
        public void J29_SavedSuggestionIsUploadedAndListedAsMine()
        {
            // Answering Save keeps the suggestion as a draft, which is why it appears under My
            // suggestions.
            SendSuggestion("Guard rail at the ramp", "Save");
            _app.Run("tap ic_view_module_white_24dp");
            _app.Run("tap My suggestions");
            var screen = _app.WaitFor("Guard rail at the ramp", 30);
            Assert.Contains("Warehouse | Category: | Occupational safety", screen);
            _app.Run("back");
            _app.Logout();
        }

        [Fact]
        public void J29_SuggestionSavedOfflineOutlastsMySuggestionsAndIsUploadedFromTheQueue()
        {
            // The suggestion stays listed from local data even though it has not been uploaded
            // yet.
            SendSuggestion("Rail for the mezzanine stairs", "Save", offline: true);
            _app.Run("tap ic_view_module_white_24dp");
            _app.Run("tap My suggestions");
            _app.WaitFor("Rail for the mezzanine stairs", 30);
            _app.Run("back");
            _app.Run("tap menu");
            _app.Run("tap Queue");
            _app.WaitFor("Do you want to upload them now");
            _app.Run("answer Upload");
            // Polls every 200 ms for up to 20 seconds for the queue to drain. The assertion below
            // then fails if items remain at the deadline.
            var end = System.DateTime.Now.AddSeconds(20);
            while (QueueManager.GetNotUploadedQueueItems().Any() && System.DateTime.Now < end)
                System.Threading.Thread.Sleep(200);
            Assert.Empty(QueueManager.GetNotUploadedQueueItems());
            _app.Run("back");
            _app.Logout();
        }

        [Fact]
        public void J29_SubmittedSuggestionIsNoLongerADraftOfMine()
        {
            SendSuggestion("Brighter lights in the car park", "Submit");
            _app.Run("tap ic_view_module_white_24dp");
            _app.Run("tap My suggestions");
            // Waiting for an existing sample draft shows the list has loaded, so the missing title
            // is a real absence and not a list still loading.
            var screen = _app.WaitFor("Anti-slip mats", 30);
            Assert.DoesNotContain("Brighter lights in the car park", screen);
            _app.Run("back");
            _app.Logout();
        }

        [Fact]
        public void J30_MySuggestionsListsTheDraftsAndOpensOneForEditing()
        {
            OpenModule("My suggestions");
            var screen = _app.WaitFor("Anti-slip mats at the loading dock", 30);
            // Only drafts are listed: the sample suggestion already submitted is not.
            Assert.DoesNotContain("Separate bins for cardboard", screen);
            Assert.Contains("Warehouse/Loading bay", screen);
            // The regex takes the bracketed index from the line naming the draft, so "[2] …
            // Anti-slip mats" becomes the command "tap 2/Place:".
            _app.Run("tap " + Regex.Match(screen, @"\[(\d+)\] [^\n]*Anti-slip mats").Groups[1].Value + "/Place:");
            screen = _app.WaitFor("The ramp is slippery when wet.", 30);
            // Opening a draft shows the same page used for new suggestions, filled with that
            // draft's text.
            Assert.Contains("TerminalSuggestionPage", screen);
            _app.Run("back");
            _app.Run("back");
            _app.Logout();
        }

        [Fact]
        public void J43_TerminalModeListsTheWorkplacesOpensAPlaceAndLeavesOnlyWithThePin()
        {
            try
            {
                _app.Run("tap settings");
                // Enables terminal mode and locks settings with PIN 4711, which is needed to leave
                // terminal mode later.
                _app.Run("tap swTerminalMode");
                _app.Run("tap switch Lock settings");
                _app.Run("type entryPin 4711");
                _app.Run("tap ic_done");
                // The terminal's places are the risk-assessment workplaces of the account (admin: 4 and 5).
                _app.Login("admin", "Admin#2025");
                var screen = _app.WaitFor("TerminalPlaceSelectionPage", 40);
                screen = _app.WaitFor("Office 1.01");
                Assert.Contains("[0] Workshop", screen);
                // Warehouse is not one of the admin account's workplaces, so the list must not
                // show it.
                Assert.DoesNotContain("Warehouse", screen);
                _app.Run("tap 0");
                screen = _app.WaitFor("New suggestion", 30);
                Assert.Contains("TerminalPlaceDetails: Workshop", screen);
                _app.Run("tap New suggestion");
                screen = _app.WaitFor("TerminalSuggestionPage", 30);
                Assert.Contains("Headquarters/Building A/Workshop", screen);
                _app.Run("back");
                _app.Run("back");
                _app.WaitFor("TerminalPlaceSelectionPage");
                _app.Run("tap glyphicons_387_log_out");
                // A wrong PIN must keep the terminal on the place selection page.
                _app.Run("input 1234");
                _app.Run("answer OK");
                Assert.Contains("TerminalPlaceSelectionPage", _app.Run("show"));
                _app.Run("tap glyphicons_387_log_out");
                // The configured PIN leaves terminal mode and returns to the login method
                // selection.
                _app.Run("input 4711");
                _app.Run("answer OK");
                _app.WaitFor("LoginMethodSelectionPage");
            }
            finally
            {
                // Terminal mode and the PIN are device settings that a logout keeps: off again for the next tests.
                HostPlatform.MainLoop.InvokeAsync(() =>
                {
                    // The settings are changed on the host main loop, and Wait blocks until that
                    // is done, so the next test starts with terminal mode off.
                    ApplicationPropertyManager.Instance.SetPropertyValue("AP_TerminalModeEnabled", false);
                    ApplicationPropertyManager.Instance.SetPropertyValue("AP_PinEnabled", false);
                    ApplicationPropertyManager.Instance.RemoveProperty("AP_Pin");
                    return System.Threading.Tasks.Task.CompletedTask;
                }).Wait();
            }
        }
    }
}
