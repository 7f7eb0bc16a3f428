/*
 * Tests inspections, inspection objects and maintenance logs with the admin account. Most tests
 * change or find a record through the screens, then reload it through the managers and read the
 * stored Realm objects to check what the server returned. The reloads run in Task.Run and are
 * waited for with GetAwaiter().GetResult(), so the checks run only after they have finished.
 * OpenModule logs in and keeps tapping the modules icon until the wanted entry shows, then opens
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quaveTix.Core;
using quaveTix.Models.Inspection;
using Xunit;

namespace quaveTix.Tests
{
    [Collection("app")]
    public class InspectionTests
    {
        private readonly AppFixture _app;

        public InspectionTests(AppFixture app)
        {
            _app = app;
            _app.Reset();
        }

        private void OpenModule(string entry)
        {
            _app.Login("admin", "Admin#2025");
            _app.WaitFor("Alex Admin", 60);
            // The modules menu opens once the dashboard has finished loading.
            for (var i = 0; i < 60 && !_app.Run("tap ic_view_module_white_24dp").Contains(entry); i++)
            {
                System.Threading.Thread.Sleep(500);
            }

            _app.Run("tap " + entry);
        }

        [Fact]
        public void J24_ChecklistResultsAndTheDoneInspectionComeBackFromTheServer()
        {
            OpenModule("inspection_submodule_inspection");
            _app.WaitFor("All categories");
            // The search text is typed into the search bar, and "enter" submits it. A single match
            // for the code must remain.
            _app.Run("type _customSearchBarEntry F-13");
            _app.Run("enter");
            _app.WaitFor("Inspections (1)");
            _app.Run("tap 0");
            _app.WaitFor("Pressure (bar)", 30);
            _app.WaitFor("Admin, Alex");
            _app.Run("tap Result");
            // Types 14 as the numeric result, confirms the item as done and sends the inspection
            // with the check icon.
            _app.Run("type entryNumeric 14");
            _app.Run("enter");
            _app.Run("tap Done");
            _app.Run("tap ic_check_black");
            _app.WaitFor("Upload successful.", 30);

            Task.Run(async () =>
            {
                // Reloads inspection 502 and its checklists from the server, so the checks below
                // read what the server stored.
                Assert.True((await InspectionManager.Instance.LoadById(502)).Success);
                Assert.True((await InspectionChecklistsManager.Instance.Load(new List<int> { 502 })).Success);
            }).GetAwaiter().GetResult();
            var inspection = InspectionManager.Instance.GetById(502);
            Assert.Equal(RInspectionDetails.RESULT_DONE, inspection.Result);
            Assert.False(string.IsNullOrEmpty(inspection.CheckedDate));
            var results = InspectionChecklistsManager.Instance.GetByInspectionId(502).Select(c => c.ResultValue).ToList();
            // The second checklist value is the 14 typed above.
            Assert.Equal(new[] { "1", "14" }, results);
            _app.Logout();
        }

        [Fact]
        public void J25_AnInspectionObjectIsFoundInTheListAndBySearch()
        {
            OpenModule("inspection_submodule_objects");
            _app.WaitFor("All categories");
            _app.Run("tap 0");
            // The unfiltered list has three objects, and the search narrows it to one.
            _app.WaitFor("Inspection objects (3)");
            _app.Run("type _customSearchBarEntry ladder");
            _app.Run("enter");
            _app.WaitFor("Inspection objects (1)");
            _app.Run("tap 0");
            var screen = _app.WaitFor("InspectionObjectDetailsPage", 30);
            screen = _app.WaitFor("Loading bay");
            Assert.Contains("LD-3003", screen);
            _app.Logout();
        }

        [Fact]
        public void J25_AScannedQRCodeOpensItsInspectionObject()
        {
            _app.Login("admin", "Admin#2025");
            _app.WaitFor("Alex Admin", 60);
            // The bottom bar opens the scanner once the dashboard has finished loading.
            for (var i = 0; i < 60 && !_app.Run("tap ic_qr_code").Contains("ZXingScannerPage"); i++)
            {
                System.Threading.Thread.Sleep(500);
            }

            // The host's "scan" command feeds the code to the scanner page, and the found-object
            // dialog is answered with Yes.
            _app.Run("scan QR-0002");
            _app.WaitFor("Inspection object found", 30);
            _app.Run("answer Yes");
            _app.WaitFor("InspectionObjectDetailsPage: Fire extinguisher F-12", 30);
            var screen = _app.WaitFor("INV-0012");
            Assert.Contains("ID: 101", screen);
            _app.Run("back");
            _app.Logout();
        }

        [Fact]
        public void J26_AChangedMaintenanceEntryIsStoredAndComesBack()
        {
            OpenModule("inspection_maintenance_log");
            _app.WaitFor("ID: 702", 30);
            _app.Run("tap ID: 702");
            _app.WaitFor("InspectionMaintenanceLogDetailsPage", 30);
            _app.WaitFor("Troubleshooting");
            // The duration is set to 3 and saved. The reload below must return it for log 702.
            _app.Run("type entryNumeric 3");
            _app.Run("enter");
            _app.Run("tap ic_check_white_24dp");
            _app.WaitFor("Upload successful.", 30);

            var log = Task.Run(async () =>
            {
                // removeDataBeforeWrite clears the stored pages before writing, and the log is
                // then searched across all stored pages by its id.
                Assert.True((await InspectionMaintenanceLogManager.Instance.LoadPaged(0, 10, objectId: 103, removeDataBeforeWrite: true)).Success);
                return DBManager.GetInstance().All<RInspectionMaintenanceLogsPaged>().ToList().SelectMany(p => p.MaintenanceLogs).First(l => l.Id == 702);
            }).GetAwaiter().GetResult();
            Assert.Equal(3, log.DurationHours);
            // The description was not edited, so it must come back unchanged.
            Assert.Equal("Loose rung", log.Description);
            _app.Logout();
        }

        [Fact]
        public void ObjectInspectionsArePagedAndUnknownRecordsAreRefused()
        {
            _app.Login("admin", "Admin#2025");
            _app.WaitFor("Alex Admin", 60);
            Task.Run(async () =>
            {
                // Two inspections of object 101, one per page; the total counts both.
                Assert.True((await InspectionManager.Instance.LoadByObjectPaged("101", 1, 1)).Success);
                var page = DBManager.GetInstance().All<RInspectionsPaged>().ToList().Last();
                Assert.Equal(2, page.TotalCount);
                Assert.Single(page.Inspections);

                // The count is stored locally, and the value is checked after the task.
                var count = await InspectionMaintenanceLogManager.Instance.GetCount(103);
                Assert.True(count.Success);

                // An object the server does not know is not found.
                Assert.False((await InspectionObjectManager.Instance.LoadById("999")).Success);
            }).GetAwaiter().GetResult();
            // The stored count for object 103 must be 1.
            Assert.Equal(1, DBManager.GetInstance().All<RInspectionMaintenanceLogsCount>().ToList().Last().TotalCount);
            _app.Logout();
        }
    }
}
