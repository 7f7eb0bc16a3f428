/*
 * End-to-end tests for scanning and linking QR codes, beacons, push messages and deep links. Each
 * test drives the app through the fixture's text commands (tap, scan, beacon, push, link, answer),
 * then checks the screen text that comes back. The fixture is reset in the constructor, so every
 * test logs in itself and logs out at its end. The last test calls the relation managers directly
 * to check what the server refuses.
 */
using System.Linq;
using quaveTix.AndroidHost;
using quaveTix.Core;
using quaveTix.Manager;
using quaveTix.Manager.data;
using Xunit;

namespace quaveTix.Tests
{
    /// <summary>J38 QR scan, J39 QR relations, J40 beacons, J41 push messages, J42 deep links.</summary>
    [Collection("app")]
    public class RelationTests
    {
        /// <summary>
        /// The app is shared by every class in the "app" collection, and xUnit hands the same
        /// fixture instance to each test.
        /// </summary>
        private readonly AppFixture _app;

        public RelationTests(AppFixture app)
        {
            _app = app;
            // xUnit builds a new instance of this class per test while the fixture lives on, so
            // the reset here runs before every test.
            _app.Reset();
        }

        /// <summary>
        /// Logs in as the admin user, opens the module bar and taps the system configuration entry
        /// whose tap text is passed in.
        /// </summary>
        private void OpenSysConfig(string menuEntry)
        {
            _app.LoginToDashboard("admin", "Admin#2025", "Alex Admin");
            _app.Run("tap ic_view_module_white_24dp");
            _app.Run("tap " + menuEntry);
        }

        [Fact]
        public void J38_ScanningAPlaceCodeFindsThePlace()
        {
            _app.LoginToDashboard("jdoe", "Welcome1!", "Jane Doe");
            _app.Run("tap ic_qr_code");
            Assert.DoesNotContain("no scanner", _app.Run("scan QR-0001"));
            var screen = _app.WaitFor("Place found");
            Assert.Contains("Workshop", screen);
            _app.Run("answer No");
            _app.Logout();
        }

        /// <summary>J38's training branch: a code linked to an optional training starts it by its topic.</summary>
        [Fact]
        public void J38_ScanningATrainingCodeStartsTheTraining()
        {
            _app.LoginToDashboard("jdoe", "Welcome1!", "Jane Doe");
            _app.Run("tap ic_qr_code");
            _app.Run("scan QR-0004");
            _app.WaitFor("First aid refresher");
            _app.Run("answer Ok");
            // The execution page's text carries the startOptional route, which shows the training
            // was started as an optional one.
            Assert.Contains("/startOptional/", _app.WaitFor("InstructionExecutionPageV2"));
            _app.Run("back");
            _app.Logout();
        }

        [Fact]
        public void J39_LinkingAndUnlinkingAQRCodeShowsInTheSysConfigList()
        {
            OpenSysConfig("ModuleSystemSubQR-Codes");
            // Row [2] is QR-0003, not yet linked. The test unlinks it again at the end, so a rerun
            // finds the same row.
            _app.WaitFor("[2] Id: 3 | Not linked | Code: QR-0003");
            _app.Run("tap glyphicons_259_qrcode");
            _app.Run("scan QR-0003");
            _app.WaitFor("New link");
            _app.Run("answer Link with place");
            _app.WaitFor("Select place");
            _app.Run("tap Warehouse");
            _app.WaitFor("The link has been created.");
            _app.Run("answer Ok");
            _app.WaitFor("Linked with place | Object:\tWarehouse | Code: QR-0003");
            // The new link is checked through MobileRelationManager as well as in the list on
            // screen.
            Assert.Equal("Warehouse", MobileRelationManager.Instance.LoadQRCodeRelation("QR-0003").Result.Description);

            _app.Run("tap 2");
            // Only the word "Delete" is fixed here, so the button's full text is read from the
            // last open dialog.
            _app.Run("answer " + Dialogs.Open.Last().Buttons.First(b => b.Contains("Delete")));
            _app.WaitFor("The link has been deleted.");
            _app.Run("answer Ok");
            _app.WaitFor("[2] Id: 3 | Not linked | Code: QR-0003");
            _app.Run("back");
            _app.Logout();
        }

        [Fact]
        public void J40_BeaconNearbyShowsWhatItIsLinkedTo()
        {
            OpenSysConfig("ModuleSystemSubIBeacons");
            _app.WaitFor("[1] Id: 12 | Not linked");
            _app.Run("tap ic_search");
            // The beacon comes near while the search runs.
            _app.Run("beacon B9407F30-F5F8-466E-AFF9-25556B57FE6D 100 1");
            // The row joins the linked place and the distance with the UUID, major 100 and minor 1
            // that the beacon command sent.
            _app.WaitFor("Building A | Unknown manufacturer | 1 m | UUID | B9407F30-F5F8-466E-AFF9-25556B57FE6D | Major | 100 | Minor | 1");
            _app.Run("back");
            _app.Run("back");
            _app.Logout();
        }

        [Fact]
        public void J41_PushMessageOpensTheTrainings()
        {
            _app.LoginToDashboard("jdoe", "Welcome1!", "Jane Doe");
            // The payload names dest_training as its destination with field id 7, and the app asks
            // before it opens the trainings.
            _app.Run("push {\"data_title\":\"Training due\",\"data_message\":\"Please do your training\",\"data_destination\":\"dest_training\",\"data_field_id\":\"7\"}");
            _app.WaitFor("Do you want to open the training?");
            _app.Run("answer Ok");
            _app.WaitFor("TrainingOverviewPageV2");
            // The last message kept by PushMessageManager carries the destination from the
            // payload.
            Assert.Equal("dest_training", quaveTix.Manager.data.push.PushMessageManager.Instance.GetLastMessage().Destination);
            _app.Run("back");
            _app.Logout();
        }

        /// <summary>
        /// J42: the app accepts a link only to the logged-in user's portal host, so the user logs in
        /// under that name (the hosts file of .ci/run points it to the server stand-in).
        /// </summary>
        [Fact]
        public void J42_DeepLinkToTheUsersPortalOpensTheMeasureAndAnotherHostIsRefused()
        {
            _app.Login("jdoe", "Welcome1!", "http://demo.sam-portal.example");
            // A longer timeout than the one-argument WaitFor is passed for the first dialog after
            // this login.
            _app.WaitFor("New tasks are available.", 40);
            _app.Run("answer OK");
            // A link to a different host is refused in the command's reply and opens no dialog.
            Assert.Contains("link refused", _app.Run("link https://other.sam-portal.example/#measure/501"));
            Assert.Empty(Dialogs.Open);
            _app.Run("link https://demo.sam-portal.example/#measure/501");
            _app.WaitFor("Do you want to open the measure?");
            _app.Run("answer Ok");
            _app.WaitFor("MeasurePage");
            Assert.Contains("Replace the damaged ladder", _app.WaitFor("Replace the damaged ladder"));
            _app.Run("back");
            _app.Logout();
        }

        [Fact]
        public void ServerRefusesLinksToUnknownObjectsAndFindsNoRelationForUnknownCodes()
        {
            _app.LoginToDashboard("admin", "Admin#2025", "Alex Admin");
            // No place with id 999 exists, so the link request fails.
            var refused = QRCodeManager.Instance.CreateQRRelation("Place", "999", "QR-0003").Result;
            Assert.False(refused.Success);
            Assert.Null(MobileRelationManager.Instance.LoadQRCodeRelation("QR-9999").Result);
            // QR-0003 is not linked, so no relation comes back for it either.
            Assert.Null(MobileRelationManager.Instance.LoadQRCodeRelation("QR-0003").Result);
            _app.Logout();
        }
    }
}
