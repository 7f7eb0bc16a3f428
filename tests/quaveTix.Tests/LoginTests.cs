using quaveTix.AndroidHost;
using Xunit;

namespace quaveTix.Tests
{
    [Collection("app")]
    public class LoginTests
    {
        private readonly AppFixture _app;

        public LoginTests(AppFixture app)
        {
            _app = app;
            _app.Reset();
        }

        /// <summary>
        /// J02 (login), J09 (the first download) and J13 (the dashboard with the user's to-dos).
        /// </summary>
        [Fact]
        public void J02_LoginDownloadsAndShowsTheUsersDashboard()
        {
            _app.Login("jdoe", "Welcome1!");
            _app.WaitFor("ModulePage");
            var screen = _app.WaitFor("Replace the damaged ladder");
            Assert.Contains("Workplace satisfaction 2025", screen);
            _app.Logout();
        }

        [Fact]
        public void J04_RestartWithTheUserLoggedInLogsInAgainByToken()
        {
            _app.Login("jdoe", "Welcome1!");
            _app.WaitFor("Jane Doe");
            Host.Restart();
            _app.WaitFor("ModulePage");
            _app.WaitFor("Jane Doe");
            _app.Logout();
        }

        [Fact]
        public void J02_WrongPasswordShowsTheServersError()
        {
            _app.Login("admin", "wrong");
            _app.WaitFor("You do not have access to this system.");
            _app.Run("answer OK");
            _app.WaitFor("LoginPage");
            _app.Run("back");
            _app.WaitFor("LoginMethodSelectionPage");
        }
    }
}
