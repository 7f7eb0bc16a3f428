/*
 * Tests communication-center tasks and the gatekeeper's visitor list only through the app's
 * screens, reading the rendered screen text with regular expressions. OpenTasks logs in, answers
 * the new-tasks notice and opens the task overview. The task tests then act on one row, reload the
 * list and check that the row has gone. The visitor tests compare what an admin account sees with
 * what a user without the gatekeeper entry sees.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace quaveTix.Tests
{
    /// <summary>
    /// J31 (visitors on site) and J32 (communication-center tasks) through the app's pages.
    /// </summary>
    [Collection("app")]
    public class CommunicationCenterTests
    {
        private readonly AppFixture _app;

        public CommunicationCenterTests(AppFixture app)
        {
            _app = app;
            _app.Reset();
        }

        /// <summary>The index of the list row showing the text.</summary>
        private static int RowOf(string screen, string text) =>
            int.Parse(Regex.Match(screen, @"\[(\d+)\] [^\n]*" + Regex.Escape(text)).Groups[1].Value);

        /// <summary>
        /// Uses the plain Login instead of LoginToDashboard because the new-tasks notice is waited
        /// for and answered here. The bell icon then opens the task overview, whose screen is
        /// returned.
        /// </summary>
        private string OpenTasks()
        {
            _app.Login("jdoe", "Welcome1!");
            _app.WaitFor("New tasks are available.", 40);
            _app.Run("answer OK");
            _app.Run("tap ic_bell");
            return _app.WaitFor("CommunicationCenterTaskOverviewPage", 30);
        }

        [Fact]
        public void J32_ConfirmedGroupTrainingLeavesTheList()
        {
            OpenTasks();
            var screen = _app.WaitFor("Confirm your participation", 30);
            // The matching rows are counted before acting, so the check after the reload compares
            // counts rather than expecting none to be left.
            var open = Regex.Matches(screen, "Confirm your participation").Count;
            // The path "row/ic_check_black" taps the check icon inside the row that RowOf found,
            // for example "[2] ... Confirm your participation" gives "tap 2/ic_check_black".
            _app.Run("tap " + RowOf(screen, "Confirm your participation") + "/ic_check_black");
            _app.WaitFor("Done");
            // The refresh icon reloads the list, and waiting for the icon again returns the screen
            // after the reload.
            _app.Run("tap ic_cached_black_24dp");
            screen = _app.WaitFor("ic_cached_black_24dp");
            // The confirmed task leaves the list; a group confirmation sent for Jane may have added others.
            Assert.Equal(open - 1, Regex.Matches(screen, "Confirm your participation").Count);
            _app.Run("back");
            _app.Logout();
        }

        [Fact]
        public void J32_AcceptedCheckupOfferAsksForFeedbackBeforeItIsSent()
        {
            // The overview screen is replaced at once by a wait for the offer row, which may load
            // later.
            var screen = OpenTasks();
            screen = _app.WaitFor("You have been offered a check-up", 30);
            // The offer shows the day it was assigned ("2025-05-02 08:00:00").
            Assert.Contains("05/02/2025", screen);
            // Accepting this offer opens a feedback question first. The second check tap answers
            // it, and only then is the task sent.
            _app.Run("tap " + RowOf(screen, "You have been offered a check-up") + "/ic_check_black");
            _app.WaitFor("Please tell us whether you have taken part.");
            _app.Run("tap ic_check_black");
            _app.WaitFor("Done");
            _app.Run("tap ic_cached_black_24dp");
            screen = _app.WaitFor("ic_cached_black_24dp");
            Assert.DoesNotContain("You have been offered a check-up", screen);
            _app.Run("back");
            _app.Logout();
        }

        [Fact]
        public void J31_GatekeeperShowsTheVisitorsCheckedInAtAGateAndTheirTrainings()
        {
            _app.Login("admin", "Admin#2025");
            _app.WaitFor("Alex Admin", 40);
            // Gives the dashboard time to finish loading before the modules menu is opened.
            _app.Run("wait 4");
            _app.Run("tap ic_view_module_white_24dp");
            _app.Run("tap gatekeeper_attendees");
            _app.WaitFor("Main gate", 30);
            _app.Run("tap Main gate");
            var screen = _app.WaitFor("Miller Electrics Ltd", 30);
            // Two checked-in visitors; a visitor who has left is not listed.
            Assert.Contains("Baker Logistics", screen);
            // Attendees and the number may be separated by any whitespace, including a line break.
            Assert.Matches(@"Attendees:\s+2", screen);
            _app.Run("tap Miller Electrics Ltd");
            // Taps a company and then one of its visitors, whose detail page lists the trainings
            // and the codes checked below.
            _app.Run("tap Miller, Petra");
            screen = _app.WaitFor("Site safety briefing", 30);
            Assert.Contains("B-ME 204", screen);
            Assert.Contains("SB-2025-17", screen);
            // Two backs leave the visitor and company pages before logging out.
            _app.Run("back");
            _app.Run("back");
            _app.Logout();
        }

        [Fact]
        public void J31_UserWithoutGatekeeperRightHasNoVisitorEntry()
        {
            _app.LoginToDashboard("jdoe", "Welcome1!", "Jane Doe");
            // The tap returns the screen with the overlay open. Its close button is present, but
            // there is no gatekeeper entry for this user.
            var screen = _app.Run("tap ic_view_module_white_24dp");
            Assert.Contains("OverlayMenuClose", screen);
            Assert.DoesNotContain("gatekeeper_attendees", screen);
            _app.Run("tap OverlayMenuClose");
            _app.Logout();
        }
    }
}
