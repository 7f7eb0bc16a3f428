/*
 * Tests surveys: an assigned survey answered from the dashboard and ended with a PDF, an ad hoc
 * survey saved half-way and resumed, and the start check against a survey's period. The UI tests
 * tap each answer row by the whole screen line that holds its question, then check the downloaded
 * overview and PDF. The last test writes assignments straight into the local database, calls
 * InitSurveyStart and removes them again.
 */
using System;
using System.Linq;
using quaveTix.AndroidHost;
using quaveTix.Core;
using quaveTix.Manager.data.survey;
using quaveTix.Models.survey;
using Xunit;

namespace quaveTix.Tests
{
    [Collection("app")]
    public class SurveyTests
    {
        private readonly AppFixture _app;

        public SurveyTests(AppFixture app)
        {
            _app = app;
            _app.Reset();
        }

        [Fact]
        public void J17_AssignedSurveyFromTheDashboardIsAnsweredEndedAndShownDone()
        {
            _app.LoginToDashboard("jdoe", "Welcome1!", "Workplace satisfaction 2025");
            _app.Run("tap Workplace satisfaction 2025");
            _app.WaitFor("Do you want to start the survey?");
            _app.Run("answer Start");
            _app.WaitFor("SurveyExecutionPage");
            _app.Run("tap round_navigate_next_24");
            // The whole trimmed screen line holding the question is tapped, not just the question
            // text.
            _app.Run("tap " + _app.WaitFor("How do you rate").Split('\n').First(l => l.Contains("How do you rate")).Trim());
            _app.Run("tap Good");
            _app.Run("tap round_navigate_next_24");
            _app.Run("tap " + _app.WaitFor("nearest escape route").Split('\n').First(l => l.Contains("nearest escape route")).Trim());
            _app.Run("tap Yes");
            _app.Run("tap round_navigate_next_24");
            _app.WaitFor("SurveyEndPage");
            _app.Run("tap Save and create PDF");
            _app.WaitFor("ModulePage");

            // The overview download now shows the survey done, and its PDF comes from the answers.
            SurveyManagementManager.Instance.LoadSurveyOverview((ids, error, message) => Assert.False(error, message)).GetAwaiter().GetResult();
            // After the overview download, assignment 301 must be in the local database with
            // status done.
            var survey = DBManager.GetInstance().All<RSurveyAssignment>().ToList().First(s => s.id == 301 && s.status == RSurveyAssignment.STATUS_DONE);
            // When DownloadPdf succeeds, its Message holds the path of the saved file, which is
            // read below.
            var pdf = SurveyManagementManager.Instance.DownloadPdf(survey.id).GetAwaiter().GetResult();
            Assert.True(pdf.Success, pdf.Message);
            // The file begins with the PDF header and holds the question as a PDF string in
            // parentheses.
            Assert.StartsWith("%PDF", System.IO.File.ReadAllText(pdf.Message));
            Assert.Contains("(How do you rate the lighting at your workplace?)", System.IO.File.ReadAllText(pdf.Message));
            _app.Logout();
        }

        [Fact]
        public void J18_UnfinishedAdhocSurveyIsResumed()
        {
            // The bottom bar takes taps only once the dashboard has loaded.
            _app.LoginToDashboard("jdoe", "Welcome1!", "Jane Doe");
            _app.Run("tap ic_view_module_white_24dp");
            _app.Run("tap userSurveyAdhocExecution");
            _app.WaitFor("Site walk check | Open");
            _app.Run("tap 0");
            _app.Run("tap " + _app.WaitFor("Are the walkways free?").Split('\n').First(l => l.Contains("Are the walkways free?")).Trim());
            _app.Run("tap Yes");
            // Cancelling after one answer asks whether to keep the answers, and saving lists the
            // survey as Started.
            _app.Run("tap Cancel");
            _app.WaitFor("Do you want to save your answers");
            _app.Run("answer Save");
            _app.WaitFor("Site walk check | Started");

            // The next tap offers the survey left open, which still holds its answer.
            _app.Run("tap 0");
            // Tapping a started survey offers the one left open instead of a fresh one.
            _app.WaitFor("You have already started this survey.");
            _app.Run("answer Open existing");
            _app.WaitFor("Are the walkways free?");
            _app.Run("tap round_navigate_next_24");
            _app.WaitFor("SurveyEndPage");
            _app.Run("tap Save and exit");
            // Save and exit lists the survey as Open again.
            _app.WaitFor("Site walk check | Open");
            _app.Run("back");
            _app.WaitFor("ModulePage");
            _app.Logout();
        }

        [Fact]
        public void J17_SurveyOutsideItsPeriodDoesNotStart()
        {
            var realm = DBManager.GetInstance();
            var expired = new RSurveyAssignment { id = 301, name = "expired", status = "open", start = "2020-01-01 00:00:00", end = "2020-12-31 23:59:59" };
            realm.Write(() => realm.Add(expired));
            // For a survey outside its period, InitSurveyStart returns no page together with the
            // localized date message.
            var (page, message) = SurveyManagementManager.Instance.InitSurveyStart<RSurveyAssignment>(expired.id, expired.ObjectId).GetAwaiter().GetResult();
            Assert.Null(page);
            Assert.Equal(LocalizationPortableLib.Localize.GetString("survey_overview_date_not_valid"), message);

            // A survey that began earlier today is in its period: the check goes on to whose it is.
            var today = new RSurveyAssignment { id = 302, name = "today", status = "done", start = DateTime.Today.AddSeconds(1).ToString("yyyy-MM-dd HH:mm:ss"), end = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss") };
            // Starting one second after midnight places the start earlier today, unless the test
            // runs within the day's first second.
            realm.Write(() => realm.Add(today));
            (page, message) = SurveyManagementManager.Instance.InitSurveyStart<RSurveyAssignment>(today.id, today.ObjectId).GetAwaiter().GetResult();
            // This message comes from a check after the period, so the period check passed.
            Assert.Equal("Cannot start..", message);
            // Both rows are removed so they do not remain in the database for later tests.
            realm.Write(() => { realm.Remove(expired); realm.Remove(today); });
        }
    }
}
