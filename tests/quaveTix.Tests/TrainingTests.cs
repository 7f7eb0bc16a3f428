/*
 * UI tests that drive the app through the AppFixture's text commands: tap, type, answer, web load
 * and web finish. Each test waits for screen text after every step and ends by logging out. The
 * constructor resets the fixture, so every test begins from the same state. Checks read the screen
 * text WaitFor returns, the local database after InstructionManager reloads, or the fixture's
 * server state. The group-confirmation test runs across two users: admin creates the confirmation,
 * and jdoe then confirms it from her task list.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using quaveTix.Core;
using quaveTix.Models.Training;
using Xunit;

namespace quaveTix.Tests
{
    /// <summary>
    /// Test classes in the same named xUnit collection run one after another, not in parallel, so
    /// they never drive the app at the same time.
    /// </summary>
    [Collection("app")]
    public class TrainingTests
    {
        private readonly AppFixture _app;

        public TrainingTests(AppFixture app)
        {
            _app = app;
            // xUnit builds a new instance for every test, so this reset runs before each one.
            _app.Reset();
        }

        /// <summary>Logs jdoe in, closes the new-tasks notice and starts a training from the dashboard.</summary>
        private void StartTraining(string headline)
        {
            _app.LoginToDashboard("jdoe", "Welcome1!", headline);

            _app.Run("tap " + headline);
            // Only after the start dialog is accepted does the instruction page appear. Its web
            // content has to be loaded before callers can send "web finish".
            _app.WaitFor("Do you want to start the training?");
            _app.Run("answer Ok");
            _app.WaitFor("InstructionExecutionPageV2");
            _app.Run("web load");
            // Waiting for "1 / 6" makes sure the web content has rendered before the caller
            // continues.
            _app.WaitFor("1 / 6");
        }

        [Fact]
        public void J19_InstructionFromTheDashboardRunsInTheWebViewAndIsRecordedDone()
        {
            StartTraining("Fire safety instruction");
            _app.Run("web finish");
            _app.WaitFor("CommentPage");
            // Skipping the comment opens a discard confirmation, which must be accepted before the
            // module page comes back.
            _app.Run("tap Don't submit");
            _app.WaitFor("Your comment will be discarded.");
            _app.Run("answer Ok");
            _app.WaitFor("ModulePage");

            // The instructions are reloaded synchronously and must succeed before the local
            // database is queried. The assertion then expects the record with utId "101" to be
            // marked done.
            Assert.True(InstructionManager.Instance.LoadAll().GetAwaiter().GetResult().Success);
            Assert.Equal("done", DBManager.GetInstance().All<RInstruction>().ToList().First(i => i.utId == "101").utStatus);
            _app.Logout();
        }

        [Fact]
        public void J22_CommentAfterATrainingIsSent()
        {
            StartTraining("Working at heights");
            _app.Run("web finish");
            _app.WaitFor("CommentPage");
            _app.Run("type EditorSubjectXaml Ladder");
            // On Android the comment is typed in its own editor, which the keyboard's Done closes.
            _app.Run("tap Comment");
            _app.Run("type EditorCommentOverlay The ladder pictures are outdated.");
            // This closes the overlay editor, so the Submit button can be reached.
            _app.Run("enter");
            _app.Run("tap Submit");
            _app.WaitFor("Do you want to send your comment?");
            _app.Run("answer Send");
            _app.WaitFor("Sent successfully.");
            _app.Run("answer Ok");
            _app.WaitFor("ModulePage");
            _app.Logout();
        }

        /// <summary>J22 from the dashboard: a training row's context action opens the comment page.</summary>
        [Fact]
        public void J22_CommentFromTheDashboardWithoutTextIsNotSent()
        {
            _app.LoginToDashboard("jdoe", "Welcome1!", "Handling hazardous substances");
            _app.Run("hold Handling hazardous substances");
            _app.Run("answer Comment");
            _app.WaitFor("CommentPage");
            _app.Run("type EditorSubjectXaml Ladder");
            // Only a subject is filled in, so the app rejects the submit with a validation message
            // and sends nothing.
            _app.Run("tap Submit");
            _app.WaitFor("Please enter a comment.");
            _app.Run("answer Ok");
            _app.Run("tap Don't submit");
            _app.WaitFor("Your comment will be discarded.");
            _app.Run("answer Ok");
            _app.WaitFor("ModulePage");
            _app.Logout();
        }

        [Fact]
        public void J20_OptionalTopicsAreFoundByFolderAndSearchAndStartedFromTheirRow()
        {
            _app.LoginToDashboard("jdoe", "Welcome1!", "Mark the escape route in the warehouse");
            _app.Run("tap ic_view_module_white_24dp");
            _app.Run("tap dlgTitleTopicOptional");
            _app.WaitFor("Safety basics");
            _app.Run("tap Safety basics");
            // WaitFor returns the visible screen text, where a row's fields are separated by " |
            // ".
            Assert.Contains("First aid refresher | ID: | 21 | Type: | Training", _app.WaitFor("First aid refresher"));
            // One second is taken off so that a run date stored slightly earlier than this moment,
            // such as a truncated one, still passes the check below.
            var started = DateTime.Now.AddSeconds(-1);
            _app.Run("tap First aid refresher");
            _app.WaitFor("Do you want to start the training?");
            _app.Run("answer Ok");
            _app.WaitFor("InstructionExecutionPageV2");
            _app.Run("web load");
            _app.Run("web finish");
            _app.WaitFor("CommentPage");
            _app.Run("tap Don't submit");
            _app.WaitFor("Your comment will be discarded.");
            _app.Run("answer Ok");
            _app.WaitFor("OptionalTrainingOverviewPage");
            // Server runs are keyed as user, then "t" and the topic ID; 21 is the ID shown in the
            // row above.
            var run = AppFixture.ServerState()["trainingRuns"]["jdoe/t21"];
            Assert.Equal("done", (string)run["status"]);
            Assert.True(DateTime.Parse((string)run["date"]) >= started); // this run, not one before

            // The search entry filters the optional topics. A Document row asks to open the
            // document rather than to start a training.
            _app.Run("type _customSearchBarEntry emergency");
            _app.Run("enter");
            Assert.Contains("Emergency plan | ID: | 22 | Type: | Document", _app.WaitFor("Emergency plan"));
            _app.Run("tap Emergency plan");
            _app.WaitFor("Do you want to open the document?");
            _app.Run("answer Ok");
            _app.WaitFor("InstructionOpenDocument");
            _app.Run("back");
            _app.Logout();
        }

        [Fact]
        public void J21_GroupConfirmationRecordsTheAttendees()
        {
            // Only the admin account is used for group confirmation here; jdoe joins later as the
            // participant.
            _app.LoginToDashboard("admin", "Admin#2025", "Check the first-aid kits");
            _app.Run("tap ic_art_schnelluebersicht_white");
            _app.Run("answer Group confirmation");
            _app.WaitFor("Forklift instruction");
            _app.Run("tap Forklift instruction");
            _app.Run("answer Select training");
            // The form shows the instructor's organisation as its path below the top of the tree.
            _app.WaitFor("quaveTix Demo GmbH/Administration");
            // The participant picker opens with the form, over its bottom bar.
            _app.Run("tap Doe, Jane");
            // This confirms the participant selection and closes the picker.
            _app.Run("tap ButtonPositive");
            _app.Run("tap Organizer");
            // The organizer field opens a text dialog, and its editor must be present before
            // typing.
            _app.WaitFor("#editor");
            _app.Run("type editor HSE team, hall 3");
            _app.Run("tap OK");
            _app.Run("type Minutes 45");
            _app.Run("enter");
            _app.Run("tap ic_check_white_24dp");
            _app.WaitFor("Sent successfully.");
            _app.Run("answer Ok");
            _app.WaitFor("ModulePage");
            _app.Logout();

            // The participant's newest confirm task shows the organizer the server received; she confirms it.
            _app.LoginToDashboard("jdoe", "Welcome1!", "Jane Doe");
            _app.Run("tap ic_bell");
            // The regex captures the bracketed row number of each "Confirm your participation"
            // entry, and Last() picks the final one. If no entry matches, Last() throws and the
            // test fails.
            var row = Regex.Matches(_app.WaitFor("Confirm your participation", 30), @"\[(\d+)\] Confirm your participation").Last().Groups[1].Value;
            _app.Run("tap " + row);
            _app.WaitFor("HSE team, hall 3");
            _app.Run("back");
            // A row number followed by "/ic_check_black" targets the check icon inside that row,
            // which confirms participation.
            _app.Run("tap " + row + "/ic_check_black");
            _app.WaitFor("Done");
            _app.Run("back");
            _app.Logout();
        }
    }
}
