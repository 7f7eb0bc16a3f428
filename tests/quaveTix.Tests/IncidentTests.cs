/*
 * Tests the first-aid book's quick entry. One test fills it in through the screens and checks that
 * it was sent rather than kept locally. The other checks how IncidentManagementManager split the
 * downloaded body parts and injury types, and that the server refuses an unknown incident type.
 * OpenQuickEntry logs in as the admin account, waits for the dashboard to stop loading and opens
 * the quick entry.
 */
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
            _app.Reset();
        }

        private void OpenQuickEntry()
        {
            _app.Login("admin", "Admin#2025");
            _app.WaitFor("Alex Admin");
            // The dashboard ignores taps while it loads.
            for (var i = 0; i < 100 && _app.Run("show") is var screen && (screen.Contains("[busy]") || screen.Contains("Loading")); i++)
                System.Threading.Thread.Sleep(200);
            // The dashboard icon opens a choice dialog, which is answered with Quick entry.
            _app.Run("tap ic_art_schnelluebersicht_white");
            _app.WaitFor("[Quick entry]");
            _app.Run("answer Quick entry");
        }

        [Fact]
        public void J23_QuickEntryIsSentToTheServer()
        {
            OpenQuickEntry();
            var screen = _app.WaitFor("Near miss");
            // Only the types marked for quick entry are offered.
            Assert.DoesNotContain("Commuting accident", screen);
            _app.Run("tap Accident at work");
            _app.WaitFor("Date of the incident");
            // The place is a required field, so a place is picked from the list.
            _app.Run("tap Place of the incident *");
            _app.WaitFor("Select place");
            _app.Run("tap Headquarters");
            // A random suffix lets the final check find exactly this entry.
            var description = "Cut while deburring " + Guid.NewGuid().ToString("N").Substring(0, 6);
            _app.Run("type editorDescription " + description);
            for (var i = 0; i < 6 && !_app.Run("show").Contains("ic_check_white_24dp"); i++)
                _app.Run("tap round_navigate_next_24");
            // The loop before this line moves forward through at most six pages until the check
            // icon appears.
            _app.Run("tap ic_check_white_24dp");
            _app.WaitFor("Upload successful.");
            _app.Run("answer Ok");
            _app.WaitFor("ModulePage");

            // Sent, not queued: the local copy is gone.
            Assert.DoesNotContain(DBManager.GetInstance().All<RIncidentManagementQuickEntry>().AsEnumerable(), e => e.Description == description);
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
            // Other body parts and the hidden toe are left out of the main list. GetBodyPart still
            // finds the toe by its id.
            Assert.DoesNotContain(manager.GetBodyParts().AsEnumerable(), p => p.id == manager.SecondLeftToeId || p.IsOtherBodyPart);
            Assert.Equal("2toe_lt", manager.GetBodyPart("2toe_lt").id);
            Assert.Equal(new[] { "Shock" }, manager.GetOtherInjuryTypes().AsEnumerable().Select(t => t.labelDefault));
            Assert.True(manager.IsQuickEntryAllowed());

            // An entry with a type id the server does not know, stored locally so that it can be
            // uploaded.
            var entry = new RIncidentManagementQuickEntry { TypeId = 3 + 96, Description = "unknown type" };
            var realm = DBManager.GetInstance();
            realm.Write(() => realm.Add(entry));
            var response = manager.UploadQuickEntry(entry).GetAwaiter().GetResult();
            Assert.False(response.Success);
            Assert.Equal("unknownIncidentType", response.Message);
            // Id stays 0 because the server refused the entry and returned no id.
            Assert.Equal(0, entry.Id);
            // The entry is removed so it is not left for later tests.
            realm.Write(() => realm.Remove(entry));
            _app.Run("back");
            _app.Logout();
        }
    }
}
