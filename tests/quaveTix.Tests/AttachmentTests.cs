/*
 * Tests attachments partly through the app's screens, using the fixture's text commands, and
 * partly through AttachmentManager and RequestFactory directly. The covered cases are listing and
 * downloading the user's own documents, taking a file from the clipboard into a measure, and then
 * uploading, renaming and deleting it, plus two requests the server must refuse. After each change
 * to the server, a Load pulls the list again, so each check reads what the server returned rather
 * than the local copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using quaveTix.Core;
using quaveTix.Manager.Api.Request;
using quaveTix.Models.Measures;
using Xunit;

namespace quaveTix.Tests
{
    /// <summary>J36 attachments of the clipboard attached to a measure, J37 my documents.</summary>
    [Collection("app")]
    public class AttachmentTests
    {
        private readonly AppFixture _app;

        public AttachmentTests(AppFixture app)
        {
            _app = app;
            _app.Reset();
        }

        /// <summary>
        /// Logs in, waits for the dashboard, opens the modules overlay and taps the given menu
        /// entry by its label key.
        /// </summary>
        private void LoginAndOpen(string menuEntry)
        {
            _app.LoginToDashboard("jdoe", "Welcome1!", "Jane Doe");
            _app.Run("tap ic_view_module_white_24dp");
            _app.Run("tap " + menuEntry);
        }

        [Fact]
        public void J37_MyDocumentsListsTheUsersDocumentsAndDownloadsOne()
        {
            LoginAndOpen("common_label_my_documents");
            // The second row is listed but not yet downloaded. The test then downloads the first
            // row through its dialog.
            _app.WaitFor("[1] First-aid certificate | File not available on this device.");
            _app.Run("tap 0");
            _app.Run("answer Download");
            // Once the download has finished, the first row shows its date instead of the
            // not-available note.
            var screen = _app.WaitFor("[0] Employment safety briefing | Date: | 03/01/2025");
            // The file path comes from AttachmentManager for the attachment with GaId 1, and the
            // text the server sent is read from that path.
            var briefing = AttachmentManager.Instance.LoadUserAttachments().Result.First(a => a.GaId == 1);
            Assert.StartsWith("Safety briefing for J. Doe", File.ReadAllText(AttachmentManager.Instance.GetAttachmentFilePath(briefing)));
            // A document that belongs to no one in this user's list is not shown.
            Assert.DoesNotContain("Workshop escape plan", screen);
            _app.Run("back");
            _app.Logout();
        }

        [Fact]
        public void J36_PhotoFromTheClipboardIsUploadedWithAMeasureThenRenamedAndDeleted()
        {
            // The random part makes the file name unique, so the clipboard row and the later
            // lookups by Title match only this file.
            var photo = Path.Combine(Path.GetTempPath(), "site-photo-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".txt");
            File.WriteAllText(photo, "photo of the damaged ladder " + Guid.NewGuid());
            LoginAndOpen("ModuleAttachementsClipboard");
            _app.WaitFor("AttachmentOverviewListPage");
            // The add-photo icon opens the picker, and the host's "file" command hands it this
            // temporary file.
            _app.Run("tap ic_add_a_photo_white_24dp");
            _app.Run("file " + photo);
            _app.WaitFor(Path.GetFileName(photo));
            _app.Run("tap 0");
            // Tapping the clipboard row offers to create a measure. That dialog is cancelled,
            // because the saving steps are done in code below.
            Assert.Contains("[Create measure]", _app.WaitFor("Create measure"));
            _app.Run("answer Cancel");

            // What MeasurePage does with the clipboard's files when the measure is saved.
            var realm = DBManager.GetInstance();
            var measure = realm.All<RMeasureDetail>().ToList().First(m => m.id == 501);
            var attachment = realm.All<RAttachment>().ToList().First(a => a.Title == Path.GetFileName(photo));
            var manager = AttachmentManager.Instance;
            // Links the attachment to measure 501's ObjectId under the list type, so
            // UploadAttachments finds it by that ObjectId.
            manager.AssignRelatedObjectIdToAttachments(new[] { attachment }, measure.ObjectId, typeof(RMeasureDetail), "measure_common");
            manager.UploadAttachments(measure.ObjectId).Wait();
            // UploadSuccess is set on the local attachment once the server accepted the upload.
            Assert.True(attachment.UploadSuccess);

            Assert.True(manager.Load(measure.ObjectId, "501", "measure_common").Result.Success);
            var stored = manager.GetAttachmentsFromRelatedObjectId(measure.ObjectId).Single(a => a.Title == Path.GetFileName(photo));
            // A nonzero GaId shows the server assigned its own id. The stored hash must equal the
            // MD5 of the original bytes.
            Assert.NotEqual(0, stored.GaId);
            Assert.Equal(RAttachment.MD5(File.ReadAllBytes(photo)), stored.Hash);

            // Realm objects can be changed only inside a write transaction.
            realm.Write(() => stored.Title = "Ladder photo");
            // Only the metadata, here the title, is sent. The reload then shows whether the server
            // kept the new title.
            Assert.True(manager.UpdateAttachmentMetaInfo(stored, false).Result.Success);
            manager.Load(measure.ObjectId, "501", "measure_common").Wait();
            Assert.Contains(manager.GetAttachmentsFromRelatedObjectId(measure.ObjectId), a => a.Title == "Ladder photo");

            stored = manager.GetAttachmentsFromRelatedObjectId(measure.ObjectId).First(a => a.Title == "Ladder photo");
            // Deletes the attachment on the server. After the reload it must be gone from the
            // measure's list.
            Assert.True(manager.DeleteAttachment(stored, false).Result.Success);
            manager.Load(measure.ObjectId, "501", "measure_common").Wait();
            Assert.DoesNotContain(manager.GetAttachmentsFromRelatedObjectId(measure.ObjectId), a => a.Title == "Ladder photo");
            _app.Logout();
        }

        [Fact]
        public void ServerRefusesAWrongChecksumAndAnotherUsersDocuments()
        {
            _app.LoginToDashboard("jdoe", "Welcome1!", "Jane Doe");
            // The body is gzip-packed the way file uploads are sent.
            var content = System.Text.Encoding.UTF8.GetBytes("some file");
            byte[] packed;
            using (var output = new MemoryStream())
            {
                // The GZipStream is disposed before output.ToArray, so the compressed data is
                // complete when it is copied.
                using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
                    gzip.Write(content, 0, content.Length);
                packed = output.ToArray();
            }
            var upload = RequestFactory.Create(RequestType.File).HandleFileUpload(AttachmentManager.API_IDENTIFIER, packed, "note.txt",
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("action", "upload"),
                    new KeyValuePair<string, string>("listType", "measure_common"),
                    new KeyValuePair<string, string>("listId", "501"),
                    new KeyValuePair<string, string>("contentMD5", RAttachment.MD5(new byte[] { 1, 2, 3 })),
                    new KeyValuePair<string, string>("gaFile", "file")
                }).Result;
            Assert.False(upload.Success);
            Assert.Equal("checksumMismatch", upload.Message);

            // Documents of the admin (user 3) are not jdoe's to read.
            Assert.False(AttachmentManager.Instance.Load(Guid.NewGuid().ToString(), "3", "user_document").Result.Success);
            _app.Logout();
        }
    }
}
