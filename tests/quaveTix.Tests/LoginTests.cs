/*
 * Tests of the login ways: manual login with its first download, a new login by the stored token
 * after a restart, a QR code login and a refused password. Each test starts from the reset login
 * method page. Successful logins end with a logout, while the refused one goes back to the login
 * methods instead.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using quaveTix.AndroidHost;
using quaveTix.Core;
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
            // The dashboard's to-do titles only appear once the first download is done.
            _app.WaitFor("ModulePage");
            var screen = _app.WaitFor("Replace the damaged ladder");
            Assert.Contains("Fire extinguisher F-12", screen);
            _app.Logout();
        }

        [Fact]
        public void J04_RestartWithTheUserLoggedInLogsInAgainByToken()
        {
            _app.Login("jdoe", "Welcome1!");
            _app.WaitFor("Jane Doe");
            // The restart happens without a logout, so the stored user remains and the app logs in
            // again by its token, skipping the login page.
            Host.Restart();
            _app.WaitFor("ModulePage");
            _app.WaitFor("Jane Doe");
            _app.Logout();
        }

        /// <summary>
        /// J03: the QR code holds the server's host, the user and a token the server issued; the
        /// URL check goes over https, where the stand-in's certificate is trusted by the user.
        /// </summary>
        [Fact]
        public void J03_LoginByQrCodeUsesTheTokenItHolds()
        {
            _app.LoginToDashboard("jdoe", "Welcome1!", "Jane Doe");
            // The token is read while the user is still stored, because the logout below forgets
            // the user.
            var token = new UserManager().GetUser().Token;
            _app.Logout();

            _app.Run("tap QR code");
            _app.WaitFor("ZXingScannerPage");
            // The code carries only the host of the server URL, with ssl 0.
            _app.Run("scan " + JsonConvert.SerializeObject(new { ssl = 0, url = new Uri(AppFixture.ServerUrl).Host, username = "jdoe", token, language = "en" }));
            var end = DateTime.Now.AddSeconds(30);
            // Until the dashboard shows or 30 seconds pass, each open dialog is answered with
            // Trust if it offers it, else with its first button. After a timeout, the WaitFor
            // below fails.
            while (!_app.Run("show").Contains("ModulePage") && DateTime.Now < end)
            {
                var dialog = Dialogs.Open.LastOrDefault();
                if (dialog != null)
                    _app.Run("answer " + (dialog.Buttons.Contains("Trust") ? "Trust" : dialog.Buttons.First()));
                System.Threading.Thread.Sleep(300);
            }
            _app.WaitFor("Jane Doe");
            _app.Logout();
        }

        [Fact]
        public void J02_WrongPasswordShowsTheServersError()
        {
            _app.Login("admin", "wrong");
            // The login fails, so there is no logout, and back leads to the login methods.
            _app.WaitFor("You do not have access to this system.");
            _app.Run("answer OK");
            _app.WaitFor("LoginPage");
            _app.Run("back");
            _app.WaitFor("LoginMethodSelectionPage");
        }
    }
}
