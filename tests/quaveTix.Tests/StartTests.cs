/*
 * Tests of jobs around the login: settings before login, the password reset request, logout,
 * forced offline mode, the inactivity timeout, a forced password change, the privacy notice and
 * the contact form. Each test starts from the reset login method page and drives the app with
 * typed host commands, checking both the screen and the app's stored state. Tests that change app
 * properties or offline mode set them back before they end.
 */
using System;
using System.Linq;
using quaveTix.AndroidHost;
using quaveTix.Core;
using Xunit;

namespace quaveTix.Tests
{
    /// <summary>
    /// The jobs on the way to the dashboard that are not the login itself (J01, J05–J08, J11, J12).
    /// </summary>
    [Collection("app")]
    public class StartTests
    {
        private readonly AppFixture _app;

        public StartTests(AppFixture app)
        {
            _app = app;
            // Runs before every test, because xUnit creates the class anew for each one.
            _app.Reset();
        }

        [Fact]
        public void J01_SettingsBeforeLoginOfferFixedUrlTimeoutAndTerminalMode()
        {
            // Run returns the screen after the command, so the settings page can be checked
            // without waiting.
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
            // The password reset is reached from the login page that appears after the URL check.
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
            _app.LoginToDashboard("jdoe", "Welcome1!", "Jane Doe");
            _app.Logout();
            // A fresh UserManager reads the stored user, which the logout has removed.
            Assert.Null(new quaveTix.Core.UserManager().GetUser());
        }

        /// <summary>
        /// J11: going offline from the toolbar runs the download for offline work and turns the
        /// forced offline mode on; the toolbar then offers to go online again.
        /// </summary>
        [Fact]
        public void J11_ForcedOfflineModeDownloadsAndCanBeLeft()
        {
            _app.LoginToDashboard("jdoe", "Welcome1!", "Mark the escape route in the warehouse");
            // The cloud icon means online and the wifi lock icon means forced offline; the test
            // switches between them.
            _app.Run("tap ic_cloud_queue_white_24dp.png");
            _app.WaitFor("Do you want to switch to offline mode?");
            _app.Run("answer Go offline");
            // The wait is longer here because the offline download runs before the icon changes.
            _app.WaitFor("ic_wifi_lock_white_24dp.png", 40);
            Assert.True(QueueManager.IsForcedOfflineModeOn());
            // The download has stored QR code records locally.
            Assert.NotEmpty(DBManager.GetInstance().All<RQRCode>());

            // The dashboard ignores taps while it loads again after the download.
            _app.Run("wait 3");
            _app.Run("tap ic_wifi_lock_white_24dp.png");
            _app.WaitFor("Offline mode is on. Do you want to go online?");
            _app.Run("answer Ok");
            _app.WaitFor("ic_cloud_queue_white_24dp.png");
            Assert.False(QueueManager.IsForcedOfflineModeOn());
            _app.Logout();
        }

        /// <summary>
        /// J12 by inactivity: the login timeout set before login (J01) ends in a countdown alert
        /// once its time has passed, and the alert's logout returns to the login methods.
        /// </summary>
        [Fact]
        public void J12_InactivityTimeoutAsksAndLogsOut()
        {
            _app.Run("tap settings");
            // The timeout is switched on and set to 1 before login; the value is stored as the
            // number 1.0.
            _app.Run("tap switch Login timeout");
            _app.Run("type entryTimeout 1");
            _app.Run("tap ic_done");
            var properties = quaveTix.Manager.data.ApplicationPropertyManager.Instance;
            Assert.Equal(1.0, properties.GetPropertyValue("AP_Timeout"));
            try
            {
                _app.LoginToDashboard("jdoe", "Welcome1!", "Handling hazardous substances");
                // The timeout comes while a page is open modally.
                _app.Run("hold Handling hazardous substances");
                _app.Run("answer Comment");
                _app.WaitFor("CommentPage");
                // A minute without activity.
                properties.SetPropertyValue("AP_TimeoutDateTime", DateTime.Now.AddSeconds(-1));
                // Waits up to 30 seconds for the countdown alert over the modal page.
                _app.WaitFor("You will be logged out automatically in", 30);
                _app.Run("answer Log out");
                _app.WaitFor("LoginMethodSelectionPage");
                Assert.Null(new UserManager().GetUser());
            }
            finally
            {
                // These run even when the test fails, so the timeout does not log out the tests
                // that follow.
                properties.RemoveProperty("AP_TimeoutEnabled");
                properties.RemoveProperty("AP_Timeout");
                properties.RemoveProperty("AP_TimeoutDateTime");
            }
        }

        [Fact]
        public void J06_ForcedPasswordChangeIsSentToTheServer()
        {
            // This account's first login leads to the password change page instead of the
            // dashboard.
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
            // The first back leaves the privacy notice, and the second leaves the login page.
            _app.Run("back");
            _app.Run("back");
            _app.WaitFor("LoginMethodSelectionPage");
        }

        [Fact]
        public void J08_ContactFormOpensTheVendorsPage()
        {
            // The contact form opens from the login method page without any login.
            var screen = _app.Run("tap Not a customer yet?");
            Assert.Contains("LoginContactFormPage", screen);
            _app.Run("back");
            _app.WaitFor("LoginMethodSelectionPage");
        }
    }
}
