using quaveTix.AndroidHost;
using Xunit;

namespace quaveTix.Tests
{
    /// <summary>
    /// The jobs on the way to the dashboard that are not the login itself (J01, J06–J08).
    /// </summary>
    [Collection("app")]
    public class StartTests
    {
        private readonly AppFixture _app;

        public StartTests(AppFixture app)
        {
            _app = app;
            _app.Reset();
        }

        [Fact]
        public void J01_SettingsBeforeLoginOfferFixedUrlTimeoutAndTerminalMode()
        {
            var screen = _app.Run("tap settings");
            Assert.Contains("#swFixedUrl", screen);
            Assert.Contains("Terminal mode", screen);
            _app.Run("back");
        }

        [Fact]
        public void J05_PasswordResetIsRequestedFromTheServer()
        {
            _app.Run("tap Manually");
            _app.Run("type uiTestUrlEntry " + AppFixture.ServerUrl);
            _app.Run("tap uiTestCheckUrlBtn");
            _app.WaitFor("uiTestUserNameEntry");
            _app.Run("tap passwordLost_48");
            _app.Run("type \"Email or username\" jdoe");
            _app.Run("tap Reset password");
            _app.WaitFor("A link to reset your password has been sent.");
            _app.Run("answer OK");
            _app.Run("back");
            _app.WaitFor("LoginMethodSelectionPage");
        }

        [Fact]
        public void J12_LogoutReturnsToTheLoginMethodsAndForgetsTheUser()
        {
            _app.Login("jdoe", "Welcome1!");
            _app.WaitFor("Jane Doe");
            _app.Logout();
            Assert.Null(new quaveTix.Core.UserManager().GetUser());
        }

        [Fact]
        public void J06_ForcedPasswordChangeIsSentToTheServer()
        {
            _app.Login("newbie", "Start123");
            _app.WaitFor("PasswordChangePage");
            _app.Run("type \"Enter current password\" Start123");
            _app.Run("type entryNewPassword Better123x");
            _app.Run("type entryConfirmPassword Better123x");
            _app.Run("tap ic_check_white_24dp");
            _app.WaitFor("The password has been changed.");
            _app.Run("answer OK");
            _app.WaitFor("ModulePage");
            _app.Logout();
        }

        [Fact]
        public void J07_PrivacyNoticeShowsTheServersText()
        {
            _app.Run("tap Manually");
            _app.Run("type uiTestUrlEntry " + AppFixture.ServerUrl);
            _app.Run("tap uiTestCheckUrlBtn");
            _app.WaitFor("Privacy notice");
            _app.Run("tap Privacy notice");
            _app.WaitFor("Your data are processed");
            _app.Run("back");
            _app.Run("back");
            _app.WaitFor("LoginMethodSelectionPage");
        }

        [Fact]
        public void J08_ContactFormOpensTheVendorsPage()
        {
            var screen = _app.Run("tap Not a customer yet?");
            Assert.Contains("LoginContactFormPage", screen);
            _app.Run("back");
            _app.WaitFor("LoginMethodSelectionPage");
        }
    }
}
