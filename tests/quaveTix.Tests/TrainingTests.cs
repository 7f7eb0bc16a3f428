using System.Linq;
using quaveTix.Core;
using quaveTix.Models.Training;
using Xunit;

namespace quaveTix.Tests
{
    [Collection("app")]
    public class TrainingTests
    {
        private readonly AppFixture _app;

        public TrainingTests(AppFixture app)
        {
            _app = app;
            _app.Reset();
        }

        /// <summary>Logs jdoe in, closes the new-tasks notice and starts a training from the dashboard.</summary>
        private void StartTraining(string headline)
        {
            _app.LoginToDashboard("jdoe", "Welcome1!", headline);

            _app.Run("tap " + headline);
            _app.WaitFor("Do you want to start the training?");
            _app.Run("answer Ok");
            _app.WaitFor("InstructionExecutionPageV2");
            _app.Run("web load");
            _app.WaitFor("1 / 6");
        }

        [Fact]
        public void J19_InstructionFromTheDashboardRunsInTheWebViewAndIsRecordedDone()
        {
            StartTraining("Fire safety instruction");
            _app.Run("web finish");
            _app.WaitFor("CommentPage");
            _app.Run("tap Don't submit");
            _app.WaitFor("Your comment will be discarded.");
            _app.Run("answer Ok");
            _app.WaitFor("ModulePage");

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
            _app.LoginToDashboard("jdoe", "Welcome1!", "Working at heights");
            _app.Run("hold Working at heights");
            _app.Run("answer Comment");
            _app.WaitFor("CommentPage");
            _app.Run("type EditorSubjectXaml Ladder");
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
        public void J20_OptionalTopicsAreFoundByFolderAndSearch()
        {
            _app.LoginToDashboard("jdoe", "Welcome1!", "Mark the escape route in the warehouse");
            Assert.True(InstructionManager.Instance.LoadRelevantFolders().GetAwaiter().GetResult().Success);
            Assert.Contains(DBManager.GetInstance().All<RInstructionFolder>().ToList(), f => f.fName == "Safety basics");
            Assert.True(InstructionManager.Instance.LoadOptionalTopicsByFolder(2).GetAwaiter().GetResult().Success);
            Assert.Contains(DBManager.GetInstance().All<RInstructionOptional>().ToList(), t => t.utHeadline == "First aid refresher");
            Assert.True(InstructionManager.Instance.FindOptionalTopics("emergency").GetAwaiter().GetResult().Success);
            Assert.Contains(DBManager.GetInstance().All<RInstructionOptional>().ToList(), t => t.utHeadline == "Emergency plan");
            _app.Logout();
        }

        [Fact]
        public void J21_GroupConfirmationRecordsTheAttendees()
        {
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
            _app.Run("tap ButtonPositive");
            _app.Run("tap ic_check_white_24dp");
            _app.WaitFor("Sent successfully.");
            _app.Run("answer Ok");
            _app.WaitFor("ModulePage");
            _app.Logout();
        }
    }
}
