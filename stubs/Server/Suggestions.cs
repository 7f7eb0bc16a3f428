// Stand-in for the company's SAM server: the suggestion (KVP) module. Categories and settings come
// from data/suggestions.json; the suggestions of each account are its entries there ("suggestions",
// by usUsrId) and what the app uploaded (state section "suggestions", by usId).
using System.Text.Json.Nodes;
using static SamServer.Sam;

namespace SamServer
{
    public static class Suggestions
    {
        private const string InWork = "INWORK";

        public static void RegisterRoutes()
        {
            Add("Suggestion_Category getAll", Categories);
            Add("Suggestion_Configuration getAll", Configuration);
            Add("Suggestion_Suggestion get", Mine);
            Add("Suggestion_Suggestion create", Create);
            Add("Suggestion_Suggestion update", Update);
        }

        /// <summary>The categories valid today (no ptaEnd, or one in the future).</summary>
        public static Reply Categories(Call call) =>
            Ok(Array(Objects(Data["suggestionCategories"])
                .Where(c => Str(c, "ptaEnd") is not { Length: > 0 } end || string.CompareOrdinal(end, Now()) > 0)
                .Select(c =>
                {
                    var row = Copy(c).AsObject();
                    row["ptaEffective"] ??= DataDate;
                    return (JsonNode)row;
                })));

        public static Reply Configuration(Call call) => Ok(Copy(Data["suggestionConfiguration"]) ?? new JsonObject());

        /// <summary>The account's suggestions, sample ones first, then the uploaded ones, newest last.</summary>
        public static Reply Mine(Call call) => Ok(Array(All(call).Select(s => (JsonNode)Copy(s))));

        /// <summary>
        /// A new suggestion: the server gives it the next usId, the author and the dates, keeps the
        /// app's ObjectId (so its local copy is replaced) and answers with the stored record.
        /// </summary>
        public static Reply Create(Call call)
        {
            if (Parse(call) is not JsonObject suggestion)
            {
                return Soft("invalidObject");
            }

            if (Str(suggestion, "usTitle").Trim().Length == 0)
            {
                return Soft("kvpTitleMissing");
            }

            var ids = All(call, everyone: true).Select(s => int.TryParse(Str(s, "usId"), out var id) ? id : 0);
            var usId = (ids.DefaultIfEmpty(0).Max() + 1).ToString();
            suggestion["usId"] = usId;
            suggestion["usUsrId"] = call.User["id"]?.GetValue<int>() ?? 0;
            suggestion["usStatus"] = Str(suggestion, "usStatus") == InWork ? InWork : "OPEN";
            suggestion["ptaCreated"] = Now();
            suggestion["ptaEffective"] = Now();
            suggestion["idHash"] = Hash($"{usId}|{Str(suggestion, "usTitle")}|{Now()}");
            State.Section("suggestions")[usId] = suggestion;
            State.Changed();
            return Ok(Copy(suggestion));
        }

        /// <summary>Changes a draft (INWORK) of the account; a submitted one can no longer be changed.</summary>
        public static Reply Update(Call call)
        {
            if (Parse(call) is not JsonObject suggestion)
            {
                return Soft("invalidObject");
            }

            var usId = Str(suggestion, "usId");
            var stored = All(call).FirstOrDefault(s => Str(s, "usId") == usId);
            if (stored == null)
            {
                return Soft("kvpNotFound");
            }

            if (Str(stored, "usStatus") != InWork)
            {
                return Soft("kvpAlreadySubmitted");
            }

            if (Str(suggestion, "usTitle").Trim().Length == 0)
            {
                return Soft("kvpTitleMissing");
            }

            suggestion["usUsrId"] = stored["usUsrId"]?.DeepClone();
            suggestion["usStatus"] = Str(suggestion, "usStatus") == InWork ? InWork : "OPEN";
            suggestion["ptaCreated"] = Str(stored, "ptaCreated");
            suggestion["ptaEffective"] = Now();
            suggestion["idHash"] = Hash($"{usId}|{Str(suggestion, "usTitle")}|{Now()}");
            State.Section("suggestions")[usId] = suggestion;
            State.Changed();
            return Ok(Copy(suggestion));
        }

        private static JsonNode Parse(Call call)
        {
            try
            {
                return JsonNode.Parse(call["object"]);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The sample and uploaded suggestions (an upload replaces a sample with its usId) of the account, or of everyone.</summary>
        private static IEnumerable<JsonObject> All(Call call, bool everyone = false)
        {
            var uploaded = State.Section("suggestions");
            var userId = Str(call.User, "id");
            return Objects(Data["suggestions"]).Where(s => uploaded[Str(s, "usId")] == null)
                .Concat(uploaded.Select(e => e.Value).OfType<JsonObject>())
                .Where(s => everyone || Str(s, "usUsrId") == userId);
        }
    }
}
