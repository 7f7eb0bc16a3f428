// Stand-in for the company's SAM server: the gatekeeper (visitors on site, from data/gatekeeper.json:
// its locations and the visitors checked in at each) and the answers to communication-center tasks
// (kept in the state section "taskAnswers", which BaseData reads for the task list and count).
using System.Text.Json.Nodes;
using static SamServer.Sam;

namespace SamServer
{
    public static class Gatekeeper
    {
        public static void RegisterRoutes()
        {
            Add("Gatekeeper_Gatekeeper getLocations", Locations);
            Add("Gatekeeper_Gatekeeper getCurrentVisitors", CurrentVisitors);
            Add("Gatekeeper_Gatekeeper getVisitorDetails", VisitorDetails);
            Add("Gatekeeper_Gatekeeper getVisitorImage", VisitorImage);
            Add("CommunicationCenter_GroupTraining confirm", ConfirmGroupTraining);
            Add("CommunicationCenter_OfferedCheckup setReadAndFeedbackForOfferedCheckups", AnswerCheckupOffer);
            Add("CommunicationCenter_OfferedCheckup setFeedbackForOfferedCheckups", AnswerCheckupFeedback);
        }

        private static JsonNode Section(string name) => Data["gatekeeper"]?[name];

        /// <summary>Only accounts with the gatekeeper right see visitors.</summary>
        private static bool MayUse(Call call) => Strings(call.User["rights"]).Contains("urGatekeeperUse");

        public static Reply Locations(Call call) =>
            MayUse(call) ? Ok(Array(Objects(Section("locations")).Select(l => Copy(l)))) : Soft("noAccess");

        /// <summary>The visitors checked in at a location (locId + locType); a location that does not exist is refused.</summary>
        public static Reply CurrentVisitors(Call call)
        {
            if (!MayUse(call))
            {
                return Soft("noAccess");
            }

            if (!Objects(Section("locations")).Any(l => Str(l, "oId") == call["locId"] && Str(l, "oType") == call["locType"]))
            {
                return Soft("unknownLocation");
            }

            var visitors = AtLocation(call).Select(v =>
            {
                var row = Copy(v).AsObject();
                // The list carries no training states; the details request adds them.
                foreach (var key in new[] { "locId", "locType", "image", "neededTrainings" })
                {
                    row.Remove(key);
                }

                return (JsonNode)row;
            }).ToList();
            return Ok(new JsonObject { ["currentVisitors"] = Array(visitors), ["totalCount"] = visitors.Count });
        }

        /// <summary>One visitor at the location with the trainings the visit needs.</summary>
        public static Reply VisitorDetails(Call call)
        {
            if (!MayUse(call))
            {
                return Soft("noAccess");
            }

            var visitor = AtLocation(call).FirstOrDefault(v => Str(v, "uId") == call["uId"] && Str(v, "oId") == call["oId"]);
            if (visitor == null)
            {
                return Soft("visitorNotFound");
            }

            var row = Copy(visitor).AsObject();
            row.Remove("locId");
            row.Remove("locType");
            row.Remove("image");
            row["neededTrainings"] ??= new JsonArray();
            return Ok(row);
        }

        /// <summary>The visitor's photo (base64 "image" in the data) as raw bytes; 404 without one.</summary>
        public static Reply VisitorImage(Call call)
        {
            if (!MayUse(call))
            {
                return Fail(403, "noAccess");
            }

            var visitor = Objects(Section("visitors")).FirstOrDefault(v => Str(v, "uId") == call["uId"]);
            return Str(visitor, "image") is { Length: > 0 } image
                ? new Reply(200, null, Convert.FromBase64String(image))
                : Fail(404, "noImage");
        }

        private static IEnumerable<JsonObject> AtLocation(Call call) =>
            Objects(Section("visitors")).Where(v => Str(v, "locId") == call["locId"] && Str(v, "locType") == call["locType"] && Bool(v, "checkedIn"));

        public static Reply ConfirmGroupTraining(Call call) =>
            Answer(call, "OPEN_GROUP_TRAINING_CONFIRM", new JsonObject { ["confirm"] = call["confirm"] == "true" });

        public static Reply AnswerCheckupOffer(Call call) =>
            Answer(call, "OPEN_OFFERED_CHECKUP_RESPONSE", new JsonObject
            {
                ["confirmRead"] = call["confirmRead"] == "true", ["confirmFeedback"] = call["confirmFeedback"] == "true",
            });

        public static Reply AnswerCheckupFeedback(Call call) =>
            Answer(call, "OPEN_OFFERED_CHECKUP_FEEDBACK", new JsonObject { ["confirm"] = call["confirm"] == "true" });

        /// <summary>
        /// Stores the answer to an open task of the account under "type/id"; a task the account
        /// does not have, or one already answered, is refused.
        /// </summary>
        private static Reply Answer(Call call, string type, JsonObject answer)
        {
            var task = BaseData.AllTasks(call.User).FirstOrDefault(t => Str(t, "type") == type && Str(t, "id") == call["id"]);
            if (task == null)
            {
                return Soft("taskNotFound");
            }

            var login = Str(call.User, "login").ToLowerInvariant();
            var answers = State.Section("taskAnswers");
            var mine = (answers[login] ??= new JsonObject()).AsObject();
            var key = $"{type}/{call["id"]}";
            if (mine[key] != null)
            {
                return Soft("taskAlreadyAnswered");
            }

            answer["date"] = Now();
            mine[key] = answer;
            State.Changed();
            return Ok();
        }
    }
}
