/*
 * Tests risk assessment against the server: rating a hazard of an activity at the Workshop place,
 * saving a description and creating a measure under a hazard, refusals for read-only nodes and for
 * cells outside the matrix, and the documents per workplace. Two helpers take the admin user from
 * login through place selection to an activity or one of its hazards. The tests then drive the UI,
 * download the hazard nodes again through RiskAssessmentNodeManager and compare the local database
 * with what was sent.
 */
using System.Linq;
using quaveTix.Core;
using quaveTix.Manager.data.RiskAssessment;
using quaveTix.Models.RiskAssessment;
using Xunit;

namespace quaveTix.Tests
{
    /// <summary>J27–J28: risk assessment and the documents per workplace, against the server stand-in.</summary>
    [Collection("app")]
    public class RiskAssessmentTests
    {
        private readonly AppFixture _app;

        public RiskAssessmentTests(AppFixture app)
        {
            _app = app;
            // The fixture outlives each test class instance, so it is reset before every test.
            _app.Reset();
        }

        /// <summary>Logs in as admin and opens a risk assessment menu entry at the Workshop.</summary>
        private string OpenAtWorkshop(string menuEntry, string shown)
        {
            _app.Login("admin", "Admin#2025");
            _app.WaitFor("Alex Admin");
            // The dashboard ignores taps while it loads.
            for (var i = 0; i < 100 && _app.Run("show") is var screen && (screen.Contains("[busy]") || screen.Contains("Loading")); i++)
                System.Threading.Thread.Sleep(200);
            // The module bar is tapped only once the dashboard is neither busy nor loading, or
            // after 100 polls of 200 ms (about 20 seconds).
            _app.Run("tap ic_view_module_white_24dp");
            _app.WaitFor(menuEntry);
            _app.Run("tap " + menuEntry);
            _app.WaitFor("Select place");
            // The search narrows the place list to the Workshop, and row 0 is tapped once its path
            // under Headquarters/Building A shows.
            _app.Run("type _customSearchBarEntry Workshop");
            _app.Run("enter");
            _app.WaitFor("Headquarters/Building A/");
            _app.Run("tap 0");
            // Returns the screen text that holds the expected text, so callers can assert on it.
            return _app.WaitFor(shown);
        }

        /// <summary>As admin, at the Workshop: the activity Grinding metal parts, its hazards, the hazard named.</summary>
        private void OpenHazard(string hazard)
        {
            OpenAtWorkshop("risk_assessment_edit_risk_assessment", "Grinding metal parts");
            _app.Run("tap Grinding metal parts");
            _app.WaitFor("btnHazard");
            _app.Run("tap btnHazard");
            _app.WaitFor(hazard);
            _app.Run("tap " + hazard);
        }

        /// <summary>
        /// Reads a node from the local database by id. AsEnumerable makes the id test run in
        /// memory, and First throws if the id is absent, which fails the test.
        /// </summary>
        private static RRiskAssessmentNode Node(string id) =>
            DBManager.GetInstance().All<RRiskAssessmentNode>().AsEnumerable().First(n => n.id == id);

        [Fact]
        public void J27_RateAHazardOfAnActivity()
        {
            OpenAtWorkshop("risk_assessment_edit_risk_assessment", "Grinding metal parts");
            _app.Run("tap Grinding metal parts");
            var screen = _app.WaitFor("btnHazard");
            // The type buttons are sorted by their texts.
            Assert.True(screen.IndexOf("Hazardous materials") < screen.IndexOf("Hazards") &&
                        screen.IndexOf("Hazards") < screen.IndexOf("Work equipment"));
            _app.Run("tap btnHazard");
            _app.WaitFor("Flying sparks and particles");
            // frmRiskFactor opens the rating. Choosing impact C Fatal injury makes the page show
            // High risk before saving.
            _app.Run("tap frmRiskFactor");
            _app.WaitFor("Impact *");
            _app.Run("tap Impact *");
            _app.WaitFor("C Fatal injury");
            _app.Run("tap C Fatal injury");
            _app.WaitFor("High risk");
            _app.Run("tap ic_check_white_24dp");
            _app.WaitFor("Sent successfully.");
            _app.Run("answer OK");

            // A new download returns the rating the server computed from its matrix.
            RiskAssessmentNodeManager.Instance.LoadNodes(RRiskAssessmentNode.TYPE_HAZARD, "4", "100", null).GetAwaiter().GetResult();
            // Node 110 is the hazard just rated, and impact C comes back stored as impact id 3.
            var node = Node("110");
            Assert.Equal(3, node.impactId);
            Assert.Equal("High risk", node.riskRating.ratingText);
            _app.Run("back");
            _app.Run("back");
            _app.Logout();
        }

        [Fact]
        public void J27_ServerKeepsDescriptionsAndRefusesReadOnlyNodesAndCellsOutsideTheMatrix()
        {
            OpenHazard("Noise");
            _app.WaitFor("ID: 120");
            _app.Run("tap Description");
            _app.WaitFor("#editor");
            _app.Run("type editor Hearing protection zone");
            _app.Run("tap OK");
            _app.Run("tap ic_check_white_24dp");
            _app.WaitFor("Sent successfully.");
            _app.Run("answer OK");
            var manager = RiskAssessmentNodeManager.Instance;
            // Node 140 is read-only, so saving its description is refused.
            Assert.False(manager.SaveDescription("140", "read only").GetAwaiter().GetResult().Success);
            // A rating that names a cell outside the matrix is refused as well.
            Assert.False(manager.SaveRiskRating(120, 9, 1, 0).GetAwaiter().GetResult().Success);

            // The hazards are downloaded again, so the description below is read back from the
            // server's answer.
            manager.LoadNodes(RRiskAssessmentNode.TYPE_HAZARD, "4", "100", null).GetAwaiter().GetResult();
            Assert.Equal("Hearing protection zone", Node("120").description);
            // The probabilities offered are those of the matrix of the configured type and area.
            Assert.Equal(new[] { "1 Unlikely", "2 Possible", "3 Likely" },
                RiskAssessmentManager.Instance.GetMatrixProbabilities(RiskAssessmentManager.MATRIX_AREA_HAZARD, RiskAssessmentManager.MATRIX_TYPE_NOHL).Select(p => p.text));
            // Cell 3,3 of the hazard matrix of type nohl is classed High risk, which matches the
            // rating shown in J27.
            Assert.Equal("High risk", RiskAssessmentManager.Instance.GetMatrixClass("hazard", "nohl", 3, 3).text);
            _app.Run("back");
            _app.Run("back");
            _app.Logout();
        }

        [Fact]
        public void J27_MeasureCreatedForAHazardIsListedUnderIt()
        {
            // A random six-hex-digit suffix keeps the title unique across runs, so the row found
            // below belongs to this run.
            var title = "Install a spark guard " + System.Guid.NewGuid().ToString("N").Substring(0, 6);
            OpenHazard("Flying sparks and particles");
            _app.WaitFor("#actions");
            // actions lists the hazard's measures, and the add icon opens a new measure with ID 0.
            _app.Run("tap actions");
            _app.WaitFor("Provide safety goggles");
            _app.Run("tap ic_add_circle_outline_black_24dp");
            _app.WaitFor("ID: 0");
            _app.Run("tap Title *");
            _app.WaitFor("#editor");
            _app.Run("type editor " + title);
            _app.Run("tap OK");
            _app.Run("tap ic_check_white_24dp");
            _app.WaitFor("Upload successful.");
            _app.Run("answer OK");

            // The hazard's measures are downloaded again and list the new one.
            var row = _app.WaitFor(title).Split('\n').First(l => l.Contains(title));
            // A newly created measure is listed with status Open.
            Assert.Contains("Status: | Open", row);
            _app.Run("back");
            _app.Run("back");
            _app.Run("back");
            _app.Logout();
        }

        [Fact]
        public void J28_WorkplaceShowsTheDocumentsOfItsActivities()
        {
            // The documents are grouped by place: the Workshop's group holds two.
            OpenAtWorkshop("risk_assessment_view_per_workplace", "(2)");
            // Opening the Workshop group lists its documents; a document of other activities must
            // not appear.
            _app.Run("tap Workshop");
            var screen = _app.WaitFor("Operating instruction angle grinder");
            Assert.Contains("Cutting oil safety data sheet", screen);
            Assert.DoesNotContain("Screen work", screen);
            _app.Logout();
        }
    }
}
