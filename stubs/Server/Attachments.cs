// Stand-in for the company's SAM server: the files attached to a record (listType + listId: a
// measure, a suggestion, a quick entry, a place, ...) and the user's own documents (listType
// "user_document", listId = the user's id). The sample files come from data/attachments.json
// (their text content inline); uploads are kept in the state ("attachments" by gaId) with their
// bytes in the files/ folder beside the state file.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using static SamServer.Sam;

namespace SamServer
{
    public static class Attachments
    {
        private const string UserDocuments = "user_document";

        public static void RegisterRoutes()
        {
            Add("Attachment_Attachment getAll", GetAll);
            Add("Attachment_Attachment upload", Upload);
            Add("Attachment_Attachment getContent", GetContent);
            Add("Attachment_Attachment update", Update);
            Add("Attachment_Attachment delete", Delete);
        }

        private static string FileFolder => Path.Combine(Path.GetDirectoryName(State.File), "files");

        /// <summary>Every attachment: the samples, changed or deleted by the state, and the uploads.</summary>
        private static List<JsonObject> All()
        {
            var changes = State.Section("attachments");
            var all = Objects(Data["attachments"]).Select(a => (JsonObject)Copy(a)).ToList();
            foreach (var (gaId, change) in changes)
            {
                var attachment = all.FirstOrDefault(a => Str(a, "gaId") == gaId);
                if (attachment == null)
                {
                    all.Add((JsonObject)Copy(change));
                    continue;
                }

                attachment["title"] = Str(change, "title");
                attachment["deleted"] = Bool(change, "deleted");
            }

            return all.Where(a => !Bool(a, "deleted")).ToList();
        }

        /// <summary>A user's documents are the user's own; other lists are open to every user.</summary>
        private static bool MayRead(Call call, string listType, string listId) =>
            listType != UserDocuments || listId == Str(call.User, "id");

        private static JsonObject Find(Call call)
        {
            var listType = call["listType"];
            var listId = call["listId"];
            return MayRead(call, listType, listId)
                ? All().FirstOrDefault(a => Str(a, "gaId") == call["gaId"] && Str(a, "listType") == listType && Str(a, "listId") == listId)
                : null;
        }

        /// <summary>The list's attachments as RAttachment JSON (without the stored content).</summary>
        public static Reply GetAll(Call call)
        {
            var listType = call["listType"];
            var listId = call["listId"];
            if (string.IsNullOrEmpty(listType) || !int.TryParse(listId, out _))
            {
                return Soft("missingParameter");
            }

            if (!MayRead(call, listType, listId))
            {
                return Fail(403, "noAccess");
            }

            return Ok(Array(All().Where(a => Str(a, "listType") == listType && Str(a, "listId") == listId).Select(Meta)));
        }

        private static JsonObject Meta(JsonObject attachment)
        {
            var meta = (JsonObject)Copy(attachment);
            meta.Remove("content");
            meta.Remove("deleted");
            meta["id"] = meta["gaId"]?.DeepClone();
            meta["relatedType"] = Str(attachment, "listType");
            meta["relatedId"] = meta["listId"]?.DeepClone();
            meta["hash"] = Str(attachment, "contentMD5");
            meta["ptaEffective"] ??= DataDate;
            return meta;
        }

        /// <summary>
        /// Stores the gzip-compressed file part gaFile when the MD5 of the unpacked file is the
        /// contentMD5 sent with it.
        /// </summary>
        public static Reply Upload(Call call)
        {
            var listType = call["listType"];
            var listId = call["listId"];
            var file = call.Form.Files["gaFile"];
            if (string.IsNullOrEmpty(listType) || !int.TryParse(listId, out var listNumber) || file == null)
            {
                return Soft("missingParameter");
            }

            if (!MayRead(call, listType, listId))
            {
                return Fail(403, "noAccess");
            }

            byte[] content;
            try
            {
                using var gzip = new GZipStream(file.OpenReadStream(), CompressionMode.Decompress);
                using var unpacked = new MemoryStream();
                gzip.CopyTo(unpacked);
                content = unpacked.ToArray();
            }
            catch (InvalidDataException)
            {
                return Soft("invalidFile");
            }

            var md5 = Convert.ToHexStringLower(MD5.HashData(content));
            if (!string.Equals(md5, call["contentMD5"], StringComparison.OrdinalIgnoreCase))
            {
                return Soft("checksumMismatch");
            }

            var gaId = All().Concat(Objects(Data["attachments"])).Select(a => int.TryParse(Str(a, "gaId"), out var id) ? id : 0)
                .Concat(State.Section("attachments").Select(p => int.TryParse(p.Key, out var id) ? id : 0)).DefaultIfEmpty(0).Max() + 1;
            Directory.CreateDirectory(FileFolder);
            File.WriteAllBytes(Path.Combine(FileFolder, gaId.ToString()), content);
            var name = string.IsNullOrEmpty(call["fileLinkName"]) ? file.FileName : call["fileLinkName"];
            var attachment = new JsonObject
            {
                ["gaId"] = gaId, ["listType"] = listType, ["listId"] = listNumber, ["title"] = string.IsNullOrEmpty(call["title"]) ? name : call["title"],
                ["file"] = name, ["fileLinkName"] = name, ["extension"] = Path.GetExtension(name).TrimStart('.').ToLowerInvariant(),
                ["contentMD5"] = md5, ["fileSize"] = content.Length, ["isLink"] = false, ["type"] = "file",
                ["date"] = DateTime.Now.ToString("yyyy-MM-dd"), ["ptaEffective"] = Now(), ["uploadedBy"] = Str(call.User, "login"),
            };
            State.Section("attachments")[gaId.ToString()] = attachment;
            State.Changed();
            return Ok(Meta(attachment));
        }

        /// <summary>The file's bytes: an upload's stored file or a sample's inline text.</summary>
        public static Reply GetContent(Call call)
        {
            var attachment = Find(call);
            if (attachment == null)
            {
                return Soft("unknownAttachment");
            }

            var stored = Path.Combine(FileFolder, Str(attachment, "gaId"));
            return new Reply(200, null, File.Exists(stored) ? File.ReadAllBytes(stored) : Encoding.UTF8.GetBytes(Str(attachment, "content")));
        }

        public static Reply Update(Call call)
        {
            var attachment = Find(call);
            if (attachment == null)
            {
                return Soft("unknownAttachment");
            }

            if (string.IsNullOrWhiteSpace(call["title"]))
            {
                return Soft("missingParameter");
            }

            attachment["title"] = call["title"];
            attachment["ptaEffective"] = Now();
            State.Section("attachments")[Str(attachment, "gaId")] = Copy(attachment);
            State.Changed();
            return Ok();
        }

        public static Reply Delete(Call call)
        {
            var attachment = Find(call);
            if (attachment == null)
            {
                return Soft("unknownAttachment");
            }

            attachment["deleted"] = true;
            State.Section("attachments")[Str(attachment, "gaId")] = Copy(attachment);
            State.Changed();
            File.Delete(Path.Combine(FileFolder, Str(attachment, "gaId")));
            return Ok();
        }
    }
}
