// Stand-in for the training module of the SAM server (Training_Configuration, Training_Instruction,
// Training_Optional, Document, Training_TopicGroup, Message_Message) and for the training
// execution page the app opens in its web view (/app2/TopicExecution/view/...). Topics, folders and
// documents and the instructions assigned to users ("instructions", "assignees" by login) come from
// data/trainings.json; executions, group confirmations and comments go to the state ("trainingRuns",
// "groupConfirmations", "comments"). A group confirmation that asks the participants to confirm gives
// each of them a confirm task in the communication center.
using System.Text;
using System.Text.Json.Nodes;
using static SamServer.Sam;

namespace SamServer
{
    public static class Trainings
    {
        public const string ExecutionPath = "/app2/TopicExecution/view";

        public static void RegisterRoutes()
        {
            Add("Training_Configuration getAll", Configuration);
            Add("Training_Instruction", Instructions);
            Add("Training_Instruction getTrainingList", Instructions);
            Add("Training_Optional getAllRelevantFolderByUser", Folders);
            Add("Training_Optional getTopicsByFolder", call => Optional(call, t => Str(t, "fId") == call["fId"]));
            Add("Training_Optional search", call => Optional(call, t => Str(t, "utHeadline").Contains(call["query"], StringComparison.OrdinalIgnoreCase)));
            Add("Training_Optional searchByTopicIds", call => Optional(call, t => Strings(JsonNode.Parse(call["topicIds"] is { Length: > 0 } ids ? ids : "[]")).Contains(Str(t, "utTid"))));
            Add("Document get", Document);
            Add("Document getContent", DocumentContent);
            Add("Training_TopicGroup getGroupTopicList", GroupTopics);
            Add("Training_TopicGroup assign", GroupAssign);
            Add("Message_Message create", Comment);
        }

        private static string Login(Call call) => Str(call.User, "login").ToLowerInvariant();

        private static Reply Configuration(Call call) => Ok(Copy(Data["trainingConfiguration"]) ?? new JsonObject());

        /// <summary>The user's instructions with the status of their executions (started, done).</summary>
        private static Reply Instructions(Call call) => Ok(Array(InstructionRuns(call)));

        internal static IEnumerable<JsonObject> InstructionRuns(Call call) => UserInstructions(call.User).Select(i => WithRun(Login(call), i));

        public static IEnumerable<JsonObject> UserInstructions(JsonObject user) =>
            Objects(Data["instructions"]).Where(i => Strings(i["assignees"]).Contains(Str(user, "login").ToLowerInvariant()));

        private static JsonObject WithRun(string login, JsonObject instruction)
        {
            var row = Copy(instruction).AsObject();
            if (State.Section("trainingRuns")[$"{login}/{Str(instruction, "utId")}"] is JsonObject run)
            {
                row["utStatus"] = Str(run, "status");
                row["utSpecialStatus"] = Str(run, "status");
                row["utLastPage"] = run["page"]?.DeepClone() ?? 0;
                row["ptaEffective"] = Str(run, "date");
            }

            row["ptaEffective"] ??= DataDate;
            return row;
        }

        private static Reply Folders(Call call)
        {
            var node = call["node"] is { Length: > 0 } n ? n : "1";
            return Ok(Array(Objects(Data["trainingFolders"]).Where(f => Str(f, "fpid") == node || node == "1").Select(f => (JsonNode)Copy(f))));
        }

        private static Reply Optional(Call call, Func<JsonObject, bool> match) => Ok(Array(OptionalRows(match)));

        /// <summary>The optional training topics that match, as rows: utId 0 has the app start them by their topic id.</summary>
        internal static IEnumerable<JsonObject> OptionalRows(Func<JsonObject, bool> match) =>
            Objects(Data["optionalTrainings"]).Where(match).Select(t =>
            {
                var row = Copy(t).AsObject();
                row["utId"] = 0;
                row["ObjectId"] = Guid.NewGuid().ToString();
                return row;
            });

        private static JsonObject FindDocument(Call call) =>
            Objects(Data["trainingDocuments"]).FirstOrDefault(d => Str(d, "tId") == call["tId"]);

        private static Reply Document(Call call) =>
            FindDocument(call) is JsonObject document
                ? Ok(new JsonObject { ["fileExtension"] = Str(document, "fileExtension") })
                : Soft("documentNotFound");

        private static Reply DocumentContent(Call call) =>
            FindDocument(call) is JsonObject document
                ? new Reply(200, null, Encoding.UTF8.GetBytes(Str(document, "content")))
                : Fail(404, "documentNotFound");

        private static Reply GroupTopics(Call call) =>
            Ok(Array(Objects(Data["groupTopics"]).Select(t => (JsonNode)Copy(t))));

        /// <summary>Records who the instructor confirmed as attendees of a group topic.</summary>
        private static Reply GroupAssign(Call call)
        {
            var topic = Objects(Data["groupTopics"]).FirstOrDefault(t => Str(t, "id") == call["tId"]);
            if (topic == null)
            {
                return Soft("topicNotFound");
            }

            if (JsonNode.Parse(call["userIds"] is { Length: > 0 } ids ? ids : "[]") is not JsonArray users || users.Count == 0)
            {
                return Soft("noUsers");
            }

            var confirmations = State.Section("groupConfirmations");
            confirmations[(confirmations.Count + 1).ToString()] = new JsonObject
            {
                ["tId"] = call["tId"],
                ["instructor"] = call["ugInstructor"],
                ["organizer"] = call["ugOrganizer"],
                ["last"] = call["ugLast"],
                ["info"] = call["ugInfo1"],
                ["headline"] = Str(topic, "headline"),
                ["affirm"] = call["tGroupAffirm"] == "true",
                ["userIds"] = users.DeepClone(),
                ["by"] = Login(call),
                ["date"] = Now(),
            };
            State.Changed();
            return Ok();
        }

        /// <summary>
        /// The confirm tasks of the user: one per group confirmation that names the user as a
        /// participant and asks the participants to confirm, with what the instructor sent.
        /// </summary>
        public static IEnumerable<JsonObject> GroupConfirmTasks(JsonObject user) =>
            State.Section("groupConfirmations")
                .Where(c => Bool(c.Value, "affirm") && Strings(c.Value["userIds"]).Contains(Str(user, "id")))
                .Select(c => new JsonObject
                {
                    ["id"] = 1000 + int.Parse(c.Key),
                    ["type"] = "OPEN_GROUP_TRAINING_CONFIRM",
                    ["title"] = Str(c.Value, "headline"),
                    ["text"] = $"Confirm that you took part in the {Str(c.Value, "headline")}.",
                    ["description"] = string.Empty,
                    ["assigned"] = Str(c.Value, "date"),
                    ["start"] = Str(c.Value, "last"),
                    ["end"] = Str(c.Value, "last"),
                    ["mandatory"] = false,
                    ["assignee"] = Str(c.Value, "by"),
                    ["instructor"] = Str(c.Value, "instructor"),
                    ["organizer"] = Str(c.Value, "organizer"),
                    ["utInfo"] = Str(c.Value, "info"),
                    ["checkupId"] = 0,
                });

        /// <summary>Stores the comments (a JSON array, one per element); the reply lists them with their new ids.</summary>
        private static Reply Comment(Call call)
        {
            var node = JsonNode.Parse(call["object"] is { Length: > 0 } o ? o : "null");
            var sent = node is JsonArray array ? Objects(array).ToList() : node is JsonObject single ? new List<JsonObject> { single } : new List<JsonObject>();
            if (sent.Count == 0 || sent.Any(c => string.IsNullOrWhiteSpace(Str(c, "message"))))
            {
                return Soft("emptyComment");
            }

            var comments = State.Section("comments");
            var stored = new JsonArray();
            foreach (var comment in sent)
            {
                var id = comments.Count + 1;
                var row = Copy(comment).AsObject();
                row["id"] = id;
                row["author"] = Bool(comment, "anonym") ? string.Empty : Login(call);
                row["date"] = Now();
                comments[id.ToString()] = row;
                stored.Add(new JsonObject { ["id"] = id });
            }

            State.Changed();
            return Ok(stored);
        }

        /// <summary>
        /// GET /app2/TopicExecution/view/{kind}/{base64 of {token, utId|tId, restart}}: a plain page
        /// showing the topic; its script posts "finish" back here, which records the execution.
        /// POST .../finish/{same base64}: marks the instruction done for the token's user.
        /// </summary>
        public static async Task ExecutionPage(HttpContext context)
        {
            var path = context.Request.Path.Value!;
            var parts = path[(path.IndexOf(ExecutionPath, StringComparison.Ordinal) + ExecutionPath.Length)..].Trim('/').Split('/', 2);
            JsonObject request = null;
            try
            {
                request = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(parts.Length == 2 ? parts[1] : string.Empty))) as JsonObject;
            }
            catch (FormatException)
            {
            }
            catch (System.Text.Json.JsonException)
            {
            }

            string html;
            lock (State)
            {
                var session = request == null ? null : State.Section("tokens")[Str(request, "token")];
                var user = session == null ? null : FindUser(Str(session, "login"));
                if (user == null)
                {
                    context.Response.StatusCode = 403;
                    html = "<html><body><p>noAccess</p></body></html>";
                }
                else
                {
                    var login = Str(user, "login").ToLowerInvariant();
                    var instruction = UserInstructions(user).FirstOrDefault(i => Str(i, "utId") == Str(request, "utId"))
                                      ?? Objects(Data["optionalTrainings"]).FirstOrDefault(t => Str(t, "utTid") == Str(request, "tId"))
                                      ?? Objects(Data["groupTopics"]).Select(t => new JsonObject { ["utTid"] = Str(t, "id"), ["utHeadline"] = Str(t, "headline") })
                                          .FirstOrDefault(t => Str(t, "utTid") == Str(request, "tId"));
                    if (instruction == null)
                    {
                        context.Response.StatusCode = 404;
                        html = "<html><body><p>topicNotFound</p></body></html>";
                    }
                    else if (parts[0] == "finish" && HttpMethods.IsPost(context.Request.Method))
                    {
                        var key = $"{login}/{(Str(request, "utId") is { Length: > 0 } utId ? utId : "t" + Str(request, "tId"))}";
                        State.Section("trainingRuns")[key] = new JsonObject { ["status"] = "done", ["page"] = 0, ["date"] = Now() };
                        State.Changed();
                        State.SaveIfChanged();
                        html = "{\"success\":true}";
                    }
                    else
                    {
                        var samObject = new JsonObject
                        {
                            ["buttons"] = new JsonObject { ["forward"] = true, ["back"] = false, ["showBack"] = false, ["cancel"] = true },
                            ["finished"] = false,
                            ["page"] = new JsonObject { ["current"] = 1, ["total"] = int.TryParse(Str(instruction, "utPages"), out var pages) ? pages : 1, ["id"] = 1 },
                            ["title"] = Str(instruction, "utHeadline"),
                            ["pageTitle"] = Str(instruction, "utHeadline"),
                            ["tId"] = int.TryParse(Str(instruction, "utTid"), out var tId) ? tId : 0,
                            ["utId"] = int.TryParse(Str(request, "utId"), out var utIdValue) ? utIdValue : 0,
                            ["allowComment"] = true,
                            ["revisionDate"] = Str(instruction, "utRevisiondate"),
                        };
                        html = $"<html><head><title>{Str(instruction, "utHeadline")}</title>" +
                               $"<script type=\"application/json\" id=\"sam-object\">{samObject.ToJsonString()}</script></head>" +
                               $"<body><h1>{Str(instruction, "utHeadline")}</h1>" +
                               $"<button onclick=\"fetch(location.pathname.replace('/{parts[0]}/', '/finish/'), {{method: 'POST'}}).then(() => samBridge.receivedLastDialogConfirmedEvent(true))\">Finish</button></body></html>";
                    }
                }
            }

            context.Response.ContentType = html.StartsWith('{') ? "application/json" : "text/html; charset=utf-8";
            await context.Response.WriteAsync(html);
        }
    }
}
