/*
 * Tests login and the first offline download by calling the app's LoginManager, UserManager and
 * OfflineDataDownloadManager directly against the server at AppFixture.ServerUrl, then checking
 * what was stored locally. The shared AppFixture is reset in the constructor, so each test starts
 * logged out on the login method page. Tests that log in end with DBManager.Logout so the stored
 * user and data do not reach the next test.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.iOS.Models.Users;
using quaveTix.Manager.Api;
using quaveTix.Manager.Api.OfflineData;
using quaveTix.Models;
using quaveTix.Models.Labels;
using Xunit;
using static quaveTix.Manager.Api.LoginManager;

namespace quaveTix.Tests
{
    /// <summary>
    /// The login and the first download through the app's own LoginManager and download code,
    /// against the server stand-in.
    /// </summary>
    [Collection("app")]
    public class ApiTests
    {
        /// <summary>
        /// One AppFixture instance is shared by every test class in the "app" collection, so this
        /// refers to the same running app.
        /// </summary>
        private readonly AppFixture _app;

        public ApiTests(AppFixture app)
        {
            _app = app;
            // Runs before every test because xUnit builds a new instance of this class for each
            // one.
            _app.Reset();
        }

        /// <summary>
        /// The login calls get the server address with a trailing slash.
        /// </summary>
        private static string Url => AppFixture.ServerUrl + "/";

        [Fact]
        public async Task GoodLoginStoresTheUserAndItsTokenLogsInAgain()
        {
            // A successful login stores the user, so UserManager can read its name and token back
            // straight afterwards.
            Assert.Equal(AuthStatus.UserTokenReceived, await LoginManager.Instance.AuthByLoginData("jdoe", "Welcome1!", Url));
            var user = new UserManager().GetUser();
            Assert.Equal("jdoe", user.LoginName);
            Assert.False(string.IsNullOrEmpty(user.Token));

            // The stored token and URL log in again without a password, while a token the server
            // never issued is answered with NoAccess.
            Assert.Equal(AuthStatus.UserTokenReceived, await LoginManager.Instance.AuthByToken(user.Token, new Uri(user.Url)));
            Assert.Equal(AuthStatus.NoAccess, await LoginManager.Instance.AuthByToken("not-a-token", new Uri(user.Url)));
            DBManager.Logout();
        }

        [Fact]
        public async Task RefusedLoginsGiveTheirStatus()
        {
            // Each of these three accounts is refused for a different reason, and each reason maps
            // to its own AuthStatus.
            Assert.Equal(AuthStatus.NoAccess, await LoginManager.Instance.AuthByLoginData("newbie", "wrong", Url));
            Assert.Equal(AuthStatus.Locked, await LoginManager.Instance.AuthByLoginData("mlocked", "Locked1!", Url));
            Assert.Equal(AuthStatus.Licence, await LoginManager.Instance.AuthByLoginData("nolicense", "Nolicense1!", Url));
        }

        [Fact]
        public async Task FirstDownloadFillsTheLocalDatabase()
        {
            Assert.Equal(AuthStatus.UserTokenReceived, await LoginManager.Instance.AuthByLoginData("jdoe", "Welcome1!", Url));
            var downloads = OfflineDataDownloadManager.Instance;
            // The four downloads run at the same time, and Task.WhenAll returns their responses in
            // the order they were started.
            var results = await Task.WhenAll(downloads.DownloadLabels(), downloads.DownloadPlaces(), downloads.DownloadUsers(),
                downloads.DownloadUserRoles());
            // On failure, the response's Message becomes the assertion text.
            Assert.All(results, r => Assert.True(r.Success, r.Message));

            var realm = DBManager.GetInstance();
            Assert.NotEmpty(realm.All<RPlace>());
            Assert.NotEmpty(realm.All<RUsers>());
            Assert.NotEmpty(realm.All<RRole>());
            // Only the existence of at least one label is checked.
            Assert.NotNull(realm.All<RLabels>().FirstOrDefault());
            DBManager.Logout();
        }

        [Fact]
        public async Task RequestWithAnotherUserTokenIsRefused()
        {
            Assert.Equal(AuthStatus.UserTokenReceived, await LoginManager.Instance.AuthByLoginData("jdoe", "Welcome1!", Url));
            // Replacing the stored token makes the next request carry a token the server did not
            // issue for this login, and it must be refused.
            new UserManager().UpdateUserToken("forged-token");

            var response = await OfflineDataDownloadManager.Instance.DownloadPlaces();
            Assert.False(response.Success);
            DBManager.Logout();
        }
    }
}
