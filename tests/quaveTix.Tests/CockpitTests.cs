/*
 * Tests of the signed-in user's cockpit modules: the safety pass, medical check-ups and voting.
 * All tests share the app through the "app" collection, and each one starts from a reset app.
 * OpenModule logs in, waits for the dashboard and opens one entry of the module menu. From there
 * each test works with typed host commands and the screen text they return. The safety pass test
 * also reads the generated PDF back with PdfText, the voting tests enter their PIN through
 * EnterPin, and every test ends by logging out so the next reset finds no session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using quaveTix.Manager.data.SafetyPass;
using Xunit;

namespace quaveTix.Tests
{
    /// <summary>The cockpit of the signed-in user: safety pass, medical check-ups, and the voting.</summary>
    [Collection("app")]
    public class CockpitTests
    {
        /// <summary>
        /// The one fixture shared by the whole collection, so every test here drives the same
        /// running app.
        /// </summary>
        private readonly AppFixture _app;

        /// <summary>
        /// xUnit builds a new instance for each test, so this constructor runs Reset before every
        /// test and each test starts on the login method page.
        /// </summary>
        public CockpitTests(AppFixture app)
        {
            _app = app;
            _app.Reset();
        }

        /// <summary>
        /// The login waits for the user's name on the dashboard before the module menu icon and
        /// then the entry are tapped by name.
        /// </summary>
        private void OpenModule(string entry)
        {
            _app.LoginToDashboard("jdoe", "Welcome1!", "Jane Doe");
            _app.Run("tap ic_view_module_white_24dp");
            _app.Run("tap " + entry);
        }

        [Fact]
        public void J34_SafetyPassListsTheEntriesOfThePeriodAndWritesThePdf()
        {
            OpenModule("ModuleCockpitSub_SafetyPass");
            _app.WaitFor("SafetyPassPage");
            // Typing an earlier From date widens the period, so older entries are listed too.
            _app.Run("type From 2019-01-01");
            _app.Run("tap Show trainings");
            var screen = _app.WaitFor("G20 Noise");
            Assert.Contains("Fire safety instruction", screen);
            Assert.Contains("Forklift driving", screen); // valid until 2020: in the period typed
            _app.Run("tap Fire safety instruction");
            _app.Run("tap G20 Noise");
            // The two taps select two entries, and the button label counts the selection.
            Assert.Contains("Generate PDF (2)", _app.Run("show"));
            _app.Run("tap ButtonGeneratePdf");
            screen = _app.WaitFor("SafetyPassDisplayPage");
            // The display page shows each label on one line and its value on the next, so a value
            // is read as the line after its label. If a label is missing, IndexOf gives -1, index
            // 0 reads the first line, and the assertion fails.
            var lines = screen.Split('\n').Select(l => l.Trim()).ToList();
            var file = lines[lines.IndexOf("File") + 1];
            Assert.Equal("Doe, Jane", lines[lines.IndexOf("Name") + 1]);
            Assert.Equal("1", lines[lines.IndexOf("Pages") + 1]);
            var text = PdfText(file);
            Assert.Contains("Fire safety instruction", text);
            Assert.Contains("G20 Noise", text);
            // Only the two selected entries reach the PDF, so the two listed but unselected ones
            // must be absent.
            Assert.DoesNotContain("Working at heights", text);
            Assert.DoesNotContain("Forklift driving", text);
            _app.Logout();
        }

        /// <summary>
        /// The texts a PDF shows: its compressed streams opened, and the glyphs of each shown text
        /// turned into characters through the font's ToUnicode map (single glyphs and ranges).
        /// </summary>
        private static string PdfText(string file)
        {
            var pdf = File.ReadAllBytes(file);
            // Latin1 maps each byte to exactly one char, so regex match indexes in this string are
            // also byte offsets into the pdf array.
            var latin = System.Text.Encoding.Latin1.GetString(pdf);
            // Each match ends just after the stream keyword and its line break, which is where the
            // stream's bytes start. Group 1 holds the byte count from /Length.
            var streams = Regex.Matches(latin, @"/Length (\d+)[^>]*>>\s*stream\r?\n").Select(m =>
            {
                using var zlib = new ZLibStream(new MemoryStream(pdf, m.Index + m.Length, int.Parse(m.Groups[1].Value)), CompressionMode.Decompress);
                using var reader = new StreamReader(zlib, System.Text.Encoding.Latin1);
                // A stream that is not zlib data throws InvalidDataException on reading and yields
                // an empty string, so it adds no maps and no text.
                try { return reader.ReadToEnd(); } catch (InvalidDataException) { return ""; }
            }).ToList();
            int Hex(string value) => Convert.ToInt32(value, 16);
            // Glyph number to character, merged over every ToUnicode map found. A later map
            // overwrites an earlier one for the same number.
            var glyphs = new Dictionary<int, char>();
            foreach (var map in streams.Where(s => s.Contains("begincmap")))
            {
                // Lines of exactly two hex values map one glyph. Because of the anchors, a
                // three-value range line does not match here.
                foreach (Match single in Regex.Matches(map, @"^<(\w+)> <(\w+)>$", RegexOptions.Multiline))
                    glyphs[Hex(single.Groups[1].Value)] = (char)Hex(single.Groups[2].Value);
                // A range maps consecutive glyphs onto consecutive characters. For example, <0003>
                // <0005> <0041> gives 3→'A', 4→'B' and 5→'C'.
                foreach (Match range in Regex.Matches(map, @"^<(\w+)> <(\w+)> <(\w+)>$", RegexOptions.Multiline))
                    for (var glyph = Hex(range.Groups[1].Value); glyph <= Hex(range.Groups[2].Value); glyph++)
                        glyphs[glyph] = (char)(Hex(range.Groups[3].Value) + glyph - Hex(range.Groups[1].Value));
            }
            // Each hex string shown by a Tj operator is read as four-digit glyph numbers. For
            // example, "00030004" gives glyphs 3 and 4. Unmapped glyphs become '?', leftover
            // digits are dropped, and each Tj becomes one line.
            return string.Join("\n", streams.SelectMany(s => Regex.Matches(s, @"<(\w+)> Tj").Select(m => m.Groups[1].Value))
                .Select(hex => new string(Enumerable.Range(0, hex.Length / 4).Select(i => glyphs.GetValueOrDefault(Hex(hex.Substring(i * 4, 4)), '?')).ToArray())));
        }

        [Fact]
        public async Task J34_ServerGivesANormalUserOnlyTheOwnPassAndItsFile()
        {
            // The module is opened first so the manager's calls below run in the app's signed-in
            // session.
            OpenModule("ModuleCockpitSub_SafetyPass");
            _app.WaitFor("SafetyPassPage");
            var manager = SafetyPassManager.Instance;
            var from = new DateTime(2026, 1, 1);
            var to = new DateTime(2026, 12, 31);
            // Per the assertions, id 3 is refused with "noAccess" and id 2 is answered.
            var other = await manager.GetData(3, from, to);
            Assert.False(other.Success);
            Assert.Equal("noAccess", other.Message);
            Assert.True((await manager.GetData(2, from, to)).Success);
            // A PDF is produced for the entry with Id "11" but refused for the one with Id "13".
            var file = await manager.GetSamPdfFile(2, from, to, manager.GetSafetyPasses().Where(i => i.Id == "11").ToList());
            Assert.True(file.Success);
            Assert.False((await manager.GetSamPdfFile(2, from, to, manager.GetSafetyPasses().Where(i => i.Id == "13").ToList())).Success);
            _app.Logout();
        }

        [Fact]
        public void J35_CheckupsListTheUsersCheckupsAndShowTheirDetails()
        {
            OpenModule("ModuleCockpitSub_Checkup");
            // Waiting for a listed check-up title shows that the list has loaded.
            var screen = _app.WaitFor("G37 Screen work");
            Assert.Contains("Mandatory check-up", screen);
            _app.Run("tap G20 Noise");
            screen = _app.WaitFor("ArbMedCheckupDetailsPage");
            Assert.Contains("Offered check-up", screen);
            Assert.Contains("Offered check-up for work in noise.", screen);

            // Opened once more, only the overview on screen hears the manager's messages.
            _app.Run("back");
            _app.Run("back");
            _app.Run("tap ic_view_module_white_24dp");
            _app.Run("tap ModuleCockpitSub_Checkup");
            _app.WaitFor("G37 Screen work");
            // The private field is looked up on RealmDataManager, the type that declares it,
            // because reflection does not return a base class's private fields through the derived
            // type. If nothing is subscribed, the value is null and GetInvocationList throws, so
            // the test also fails then.
            var errorOccured = typeof(quaveTix.Core.RealmDataManager).GetField("ErrorOccured", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.Single(((Delegate)errorOccured.GetValue(quaveTix.Core.ArbMedCheckupManager.Instance)).GetInvocationList());
            _app.Logout();
        }

        [Fact]
        public void J33_VotingWithAPinRegistersShowsTheVoteAndEndsIt()
        {
            OpenModule("quickstart_enter_voting");
            _app.WaitFor("Join a voting");
            EnterPin("summer-party-2025");
            // The service's certificate is self-signed: the app asks once whether to trust it.
            if (_app.WaitFor("Voting").Contains("Trust"))
            {
                _app.Run("answer Trust");
                EnterPin("summer-party-2025");
            }
            // The web view's address carries the PIN as uuid and client=android.
            var screen = _app.WaitFor("/app2/vote/client?uuid=summer-party-2025&client=android");
            Assert.Contains("[web] https://", screen);
            // After this web command the app reports that the voting has ended and returns to the
            // join page.
            _app.Run("web voteEnd");
            _app.WaitFor("The voting has ended.");
            _app.Run("answer Ok");
            _app.WaitFor("Join a voting");
            _app.Logout();
        }

        [Fact]
        public void J33_UnknownOrClosedVotingIsRefused()
        {
            OpenModule("quickstart_enter_voting");
            _app.WaitFor("Join a voting");
            EnterPin("no-such-vote");
            // As in the test above, the trust question may come first and the PIN is then entered
            // again.
            if (_app.WaitFor("Voting").Contains("Trust"))
            {
                _app.Run("answer Trust");
                EnterPin("no-such-vote");
            }
            _app.WaitFor("This voting does not exist.");
            _app.Run("answer Ok");
            // A PIN whose voting is closed gets the voteClosed message instead, and no web view
            // opens.
            EnterPin("canteen-menu-2024");
            _app.WaitFor("voteClosed");
            _app.Run("answer Ok");
            Assert.DoesNotContain("[web]", _app.Run("show"));
            _app.Logout();
        }

        /// <summary>
        /// Opens the PIN prompt, waits for its text-input dialog and answers it with the PIN.
        /// </summary>
        private void EnterPin(string pin)
        {
            _app.Run("tap Enter PIN");
            _app.WaitFor("(answer <text>)");
            _app.Run("answer " + pin);
        }
    }
}
