// Stand-in for the company's SAM server: the cockpit of the signed-in user, that is the safety
// pass (trainings and check-ups with their dates, the people whose pass an account may make, the
// pass as a PDF) and the occupational medical check-ups. Data: data/cockpit.json.
using System.Text;
using System.Text.Json.Nodes;
using static SamServer.Sam;

namespace SamServer
{
    public static class Cockpit
    {
        public static void RegisterRoutes()
        {
            Add("Dashboard_SecurityPassportController getItems", SafetyPassItems);
            Add("Dashboard_SecurityPassportController getAccessibleUsers", SafetyPassUsers);
            Add("Dashboard_SecurityPassportController getFile", SafetyPassFile);
            Add("Medical_UserCheckup", Checkups);
        }

        /// <summary>Accounts with role "admin" or "all" may make the pass of every user, the others only their own.</summary>
        private static bool MayActFor(Call call, string userId) =>
            Str(call.User, "id") == userId || Str(call.User, "role") is "admin" or "all";

        /// <summary>
        /// The trainings and check-ups of a user that are valid at some time within rangeStart..rangeEnd
        /// (done on or before the end, valid until on or after the start).
        /// </summary>
        private static IEnumerable<JsonObject> Items(Call call, out Reply refusal)
        {
            refusal = null;
            var userId = call["userId"];
            if (!MayActFor(call, userId))
            {
                refusal = Soft("noAccess");
                return Enumerable.Empty<JsonObject>();
            }

            if (!DateOnly.TryParse(call["rangeStart"], out var start) || !DateOnly.TryParse(call["rangeEnd"], out var end) || end < start)
            {
                refusal = Soft("invalidRange");
                return Enumerable.Empty<JsonObject>();
            }

            return Objects(Data["safetyPass"]?[userId]).Where(item =>
                DateOnly.TryParse(Str(item, "timeLast"), out var last) && last <= end &&
                (!DateOnly.TryParse(Str(item, "timeEnd"), out var until) || until >= start));
        }

        public static Reply SafetyPassItems(Call call)
        {
            var items = Items(call, out var refusal).Select(i => (JsonNode)Copy(i)).ToList();
            return refusal ?? Ok(Array(items));
        }

        /// <summary>Every account, with its organisation, for admin/all roles; else none may be chosen.</summary>
        public static Reply SafetyPassUsers(Call call)
        {
            if (Str(call.User, "role") is not ("admin" or "all"))
            {
                return Ok(new JsonArray());
            }

            var organisations = Objects(Data["organisations"]).ToList();
            return Ok(Array(Objects(Data["users"]).Select(u => (JsonNode)new JsonObject
            {
                ["id"] = u["id"]?.GetValue<int>() ?? 0,
                ["name"] = Str(u, "lastName"),
                ["firstName"] = Str(u, "firstName"),
                ["fullName"] = $"{Str(u, "firstName")} {Str(u, "lastName")}".Trim(),
                ["orgName"] = Str(organisations.FirstOrDefault(o => Str(o, "oId") == Str(u, "oId")), "oName"),
            })));
        }

        /// <summary>The pass of the chosen entries (selectedItems ["id",..]) as a one-page PDF.</summary>
        public static Reply SafetyPassFile(Call call)
        {
            var items = Items(call, out var refusal).ToList();
            if (refusal != null)
            {
                return refusal;
            }

            var selected = JsonNode.Parse(call["selectedItems"] is { Length: > 0 } s ? s : "[]") as JsonArray;
            var chosen = items.Where(i => Strings(selected).Contains(Str(i, "id"))).ToList();
            if (chosen.Count == 0)
            {
                return Soft("noItemsSelected");
            }

            var person = Objects(Data["users"]).FirstOrDefault(u => Str(u, "id") == call["userId"]);
            var lines = new List<string> { $"Safety pass {Str(person, "firstName")} {Str(person, "lastName")}", $"{call["rangeStart"]} - {call["rangeEnd"]}" };
            lines.AddRange(chosen.Select(i => $"{Str(i, "name")}: {Str(i, "timeLast")} - {Str(i, "timeEnd")}"));
            return new Reply(200, null, Pdf(lines));
        }

        /// <summary>The check-ups of the signed-in user.</summary>
        public static Reply Checkups(Call call) =>
            Ok(Array(Objects(Data["checkups"]?[Str(call.User, "id")]).Select(c => (JsonNode)Copy(c))));

        /// <summary>A minimal PDF 1.4 with one page holding the lines in Helvetica.</summary>
        private static byte[] Pdf(IEnumerable<string> lines)
        {
            string Escape(string text) => text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            var content = "BT /F1 12 Tf 50 780 Td 16 TL " + string.Concat(lines.Select(l => $"({Escape(l)}) Tj T* ")) + "ET";
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                $"<< /Length {Encoding.Latin1.GetByteCount(content)} >>\nstream\n{content}\nendstream",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }

            var xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }
}
