using System;
using System.Linq;
using quaveTix.Core;
using quaveTix.Manager;
using quaveTix.Models.IncidentManagement;
using Xunit;

namespace quaveTix.Tests
{
    /// <summary>J23: the quick entry of the first-aid book, against the server stand-in.</summary>
    [Collection("app")]
    public class IncidentTests
    {
        private readonly AppFixture _app;

        public IncidentTests(AppFixture app)
        {
            _app = app;
        }

        private void OpenQuickEntry()
        {
            _app.Login("admin", "Admin#2025");
            _app.WaitFor("Check the first-aid kits");
            _app.Run("tap ic_art_schnelluebersicht_white");
            _app.WaitFor("[Quick entry]");
            _app.Run("answer Quick entry");
        }

        [Fact]
        public void J23_QuickEntryIsSentAndGetsTheServersId()
        {
            OpenQuickEntry();
            var screen = _app.WaitFor("Near miss");
            // Only the types marked for quick entry are offered.
            Assert.DoesNotContain("Commuting accident", screen);
            _app.Run("tap Accident at work");
            _app.WaitFor("Date of the incident");
            _app.Run("tap Place of the incident *");
            _app.WaitFor("Select place");
            _app.Run("tap Headquarters");
            var description = "Cut while deburring " + Guid.NewGuid().ToString("N").Substring(0, 6);
            _app.Run("type editorDescription " + description);
            for (var i = 0; i < 6 && !_app.Run("show").Contains("ic_check_white_24dp"); i++)
                _app.Run("tap round_navigate_next_24");
            _app.Run("tap ic_check_white_24dp");
            _app.WaitFor("Upload successful.");
            _app.Run("answer Ok");

            var entry = DBManager.GetInstance().All<RIncidentManagementQuickEntry>().AsEnumerable().Single(e => e.Description == description);
            Assert.Equal("Headquarters", entry.Location);
            Assert.True(entry.Id > 9000);
            _app.Run("back");
            _app.Logout();
        }

        [Fact]
        public void J23_DownloadSplitsOtherBodyPartsAndRefusesUnknownTypes()
        {
            OpenQuickEntry();
            _app.WaitFor("Near miss");
            var manager = IncidentManagementManager.Instance;
            // "Other" parts and injuries come in their own lists; hidden toes are not offered.
            Assert.Equal(new[] { "Internal organs", "Whole body" }, manager.GetOtherBodyParts().AsEnumerable().Select(p => p.labelDefault));
            Assert.DoesNotContain(manager.GetBodyParts().AsEnumerable(), p => p.id == manager.SecondLeftToeId || p.IsOtherBodyPart);
            Assert.Equal("2toe_lt", manager.GetBodyPart("2toe_lt").id);
            Assert.Equal(new[] { "Shock" }, manager.GetOtherInjuryTypes().AsEnumerable().Select(t => t.labelDefault));
            Assert.True(manager.IsQuickEntryAllowed());

            var entry = new RIncidentManagementQuickEntry { TypeId = 3 + 96, Description = "unknown type" };
            var realm = DBManager.GetInstance();
            realm.Write(() => realm.Add(entry));
            var response = manager.UploadQuickEntry(entry).GetAwaiter().GetResult();
            Assert.False(response.Success);
            Assert.Equal("unknownIncidentType", response.Message);
            Assert.Equal(0, entry.Id);
            _app.Run("back");
            _app.Logout();
        }
    }
}
