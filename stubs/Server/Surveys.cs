// Stand-in for the survey module of the SAM server (MODULE Survey, Survey_Configuration,
// Survey_ThreesixtyConfirmation, Survey_Adhoc): surveys and ad-hoc templates come from
// data/surveys.json, starts, answers, ends and confirmations of each user go to the state
// ("surveyRuns", "surveyAdhocCreated") so that later downloads show them.
using System.Text;
using System.Text.Json.Nodes;
using static SamServer.Sam;

namespace SamServer
{
    public static class Surveys
    {
        public static void RegisterRoutes()
        {
            Add("Survey_Configuration getAll", Configuration);
            Add("Survey getAll", Assignments);
            Add("Survey get", Detail);
            Add("Survey start", Start);
            Add("Survey saveUserRespond", SaveUserRespond);
            Add("Survey end", End);
            Add("Survey getPdfOfDoneSurvey", Pdf);
            Add("Survey_ThreesixtyConfirmation confirm", call => Confirm(call, true));
            Add("Survey_ThreesixtyConfirmation nonconfirm", call => Confirm(call, false));
            Add("Survey_Adhoc getAll", AdhocTemplates);
            Add("Survey_Adhoc create", AdhocCreate);
        }

        private static Reply Configuration(Call call) => Ok(Copy(Data["surveyConfiguration"]) ?? new JsonObject());

        private static string Login(Call call) => Str(call.User, "login").ToLowerInvariant();

        /// <summary>The survey of data/surveys.json or an ad-hoc survey this user created, else null.</summary>
        private static JsonObject FindSurvey(Call call, string id)
        {
            var survey = Objects(Data["surveys"]).FirstOrDefault(s => Str(s, "id") == id);
            if (survey != null)
            {
                return Strings(survey["assignees"]).Contains(Login(call)) ? survey : null;
            }

            var created = State.Section("surveyAdhocCreated")[$"{Login(call)}/{id}"];
            return created == null ? null : Objects(Data["surveyAdhoc"]).FirstOrDefault(a => Str(a, "id") == Str(created, "adhocParentId"));
        }

        private static JsonObject Run(Call call, string id) =>
            (State.Section("surveyRuns")[$"{Login(call)}/{id}"] ??= new JsonObject { ["status"] = "open", ["answers"] = new JsonObject() }).AsObject();

        private static Reply Assignments(Call call) => Ok(Array(UserAssignments(call)));

        /// <summary>The surveys assigned to the user, each with the status of the user's run.</summary>
        internal static IEnumerable<JsonObject> UserAssignments(Call call) =>
            Objects(Data["surveys"]).Where(s => Strings(s["assignees"]).Contains(Login(call))).Select(s => Assignment(call, s));

        private static JsonObject Assignment(Call call, JsonObject survey)
        {
            var run = State.Section("surveyRuns")[$"{Login(call)}/{Str(survey, "id")}"];
            return new JsonObject
            {
                ["id"] = survey["id"]?.GetValue<int>(),
                ["name"] = Str(survey, "name"),
                ["type"] = Str(survey, "type"),
                ["status"] = run == null ? "open" : Str(run, "status"),
                ["cuId"] = call.User["id"]?.DeepClone(),
                ["start"] = Str(survey, "start"),
                ["end"] = Str(survey, "end"),
                ["lastStatusDate"] = run == null ? string.Empty : Str(run, "date"),
                ["anonymous"] = Bool(survey, "anonymous"),
                ["adhocParentId"] = 0,
                ["confirmState"] = run == null ? string.Empty : Str(run, "confirmState"),
                ["confirmText"] = Str(survey, "confirmText"),
                ["desc"] = Str(survey, "desc"),
            };
        }

        /// <summary>
        /// The survey's packets as a nested-set tree under one root (lft/rgt), each question with its
        /// answers and the answer this user saved before (userRespond).
        /// </summary>
        private static Reply Detail(Call call)
        {
            var id = call["groupId"];
            var survey = FindSurvey(call, id);
            if (survey == null)
            {
                return Soft("surveyNotFound");
            }

            var answers = Run(call, id)["answers"].AsObject();
            var surveyId = int.Parse(id);
            var children = new JsonArray();
            var left = 2;
            var packetNumber = 0;
            foreach (var packet in Objects(survey["packets"]))
            {
                packetNumber++;
                var treeId = surveyId * 100 + packetNumber;
                var relations = new JsonArray();
                foreach (var question in Objects(packet["questions"]))
                {
                    var questionId = question["id"].GetValue<int>();
                    var row = new JsonObject
                    {
                        ["id"] = questionId,
                        ["type"] = Str(question, "type"),
                        ["text"] = Str(question, "text"),
                        ["answerField"] = Str(question, "answerField"),
                        ["displayType"] = Str(question, "displayType"),
                        ["maxchoices"] = question["maxchoices"]?.GetValue<int>() ?? 1,
                        ["optional"] = Bool(question, "optional"),
                        ["anonymous"] = Bool(survey, "anonymous"),
                        ["answers"] = Array(Objects(question["answers"]).Select(a => (JsonNode)new JsonObject
                        {
                            ["id"] = a["id"].GetValue<int>(),
                            ["sqId"] = questionId,
                            ["text"] = Str(a, "text"),
                            ["type"] = Str(a, "type"),
                        })),
                    };
                    if (answers[questionId.ToString()] is JsonObject saved)
                    {
                        row["userRespond"] = Copy(saved);
                    }

                    relations.Add(new JsonObject { ["id"] = questionId, ["sqId"] = questionId, ["sptId"] = treeId, ["question"] = row });
                }

                children.Add(new JsonObject
                {
                    ["id"] = treeId,
                    ["pid"] = surveyId * 100,
                    ["lft"] = left,
                    ["rgt"] = left + 1,
                    ["packet"] = new JsonObject { ["id"] = treeId, ["sptId"] = treeId, ["name"] = Str(packet, "name") },
                    ["questionPacketRelations"] = relations,
                });
                left += 2;
            }

            return Ok(new JsonObject
            {
                ["id"] = surveyId,
                ["name"] = Str(survey, "name"),
                ["type"] = Str(State.Section("surveyAdhocCreated")[$"{Login(call)}/{id}"] ?? survey, "type"),
                ["desc"] = Str(survey, "desc"),
                ["endText"] = Str(survey, "endText"),
                ["activateComment"] = Bool(survey, "activateComment"),
                ["toBeConfirmed"] = Bool(survey, "toBeConfirmed"),
                ["packetTree"] = new JsonObject
                {
                    ["id"] = surveyId * 100,
                    ["pid"] = 0,
                    ["lft"] = 1,
                    ["rgt"] = left,
                    ["packet"] = new JsonObject { ["id"] = surveyId * 100, ["sptId"] = surveyId * 100, ["name"] = Str(survey, "name") },
                    ["packetTrees"] = children,
                },
                ["preQuestions"] = Copy(survey["preQuestions"]) ?? new JsonArray(),
            });
        }

        private static Reply Start(Call call)
        {
            var id = call["groupId"];
            var survey = FindSurvey(call, id);
            if (survey == null)
            {
                return Soft("surveyNotFound");
            }

            var today = Now();
            if (string.CompareOrdinal(Str(survey, "start"), today) > 0 || (Str(survey, "end") is var end && end.Length > 0 && string.CompareOrdinal(end, today) < 0))
            {
                return Soft("surveyNotActive");
            }

            var run = Run(call, id);
            run["status"] = "started";
            run["date"] = today;
            State.Changed();
            return Ok();
        }

        /// <summary>Keeps each answer under its question; an unselected answer removes the question's answer.</summary>
        private static Reply SaveUserRespond(Call call)
        {
            if (JsonNode.Parse(call["object"]) is not JsonArray responses)
            {
                return Soft("invalidObject");
            }

            foreach (var response in Objects(responses))
            {
                var id = Str(response, "suagId");
                if (FindSurvey(call, id) == null)
                {
                    return Soft("surveyNotFound");
                }

                var answers = Run(call, id)["answers"].AsObject();
                var question = Str(response, "sqId");
                if (Bool(response, "saSelected"))
                {
                    var saved = Copy(response).AsObject();
                    saved.Remove("ObjectId");
                    answers[question] = saved;
                }
                else
                {
                    answers.Remove(question);
                }
            }

            State.Changed();
            return Ok();
        }

        private static Reply End(Call call)
        {
            var id = call["groupId"];
            if (FindSurvey(call, id) == null)
            {
                return Soft("surveyNotFound");
            }

            var run = Run(call, id);
            run["status"] = "done";
            run["date"] = Now();
            State.Changed();
            return Ok();
        }

        private static Reply Confirm(Call call, bool confirm)
        {
            var id = call["groupId"];
            if (FindSurvey(call, id) == null)
            {
                return Soft("surveyNotFound");
            }

            Run(call, id)["confirmState"] = confirm ? "confirmed" : "nonconfirmed";
            State.Changed();
            return Ok();
        }

        /// <summary>A one-page PDF listing each question with the answer the user saved.</summary>
        private static Reply Pdf(Call call)
        {
            var id = call["groupId"];
            var survey = FindSurvey(call, id);
            var run = State.Section("surveyRuns")[$"{Login(call)}/{id}"];
            if (survey == null || Str(run, "status") != "done")
            {
                return Fail(404, "surveyNotDone");
            }

            var lines = new List<string> { Str(survey, "name"), string.Empty };
            foreach (var question in Objects(survey["packets"]).SelectMany(p => Objects(p["questions"])))
            {
                var saved = run["answers"]?[Str(question, "id")];
                var answer = Objects(question["answers"]).FirstOrDefault(a => Str(a, "id") == Str(saved, "saId"));
                lines.Add(Str(question, "text"));
                lines.Add("  " + (saved == null ? "-" : Str(saved, "saAnswerText") is { Length: > 0 } text ? text : Str(answer, "text")));
            }

            return new Reply(200, null, MakePdf(lines));
        }

        private static byte[] MakePdf(List<string> lines)
        {
            var content = new StringBuilder("BT /F1 12 Tf 50 800 Td 16 TL\n");
            foreach (var line in lines)
            {
                var text = new string(line.Select(c => c < 128 ? c : '?').ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
                content.Append($"({text}) Tj T*\n");
            }

            content.Append("ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                $"<< /Length {content.Length} >>\nstream\n{content}\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }

            var xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        /// <summary>Ad-hoc templates of data/surveys.json, each with its one-to-many relation.</summary>
        private static Reply AdhocTemplates(Call call) =>
            Ok(Array(Objects(Data["surveyAdhoc"]).Select(a =>
            {
                var row = Copy(a).AsObject();
                row.Remove("packets");
                row.Remove("preQuestions");
                return (JsonNode)row;
            })));

        /// <summary>
        /// A new survey of the template for this user, ids counted on from 9000, of the type by
        /// which the app finds it again to resume it.
        /// </summary>
        private static Reply AdhocCreate(Call call)
        {
            var template = Objects(Data["surveyAdhoc"]).FirstOrDefault(a => Str(a, "id") == call["groupId"]);
            if (template == null)
            {
                return Soft("surveyNotFound");
            }

            var created = State.Section("surveyAdhocCreated");
            var id = 9000 + created.Count + 1;
            var row = new JsonObject
            {
                ["id"] = id,
                ["name"] = Str(template, "name"),
                ["type"] = "adhocExecuted",
                ["start"] = Date(DateTime.Today),
                ["end"] = Date(DateTime.Today.AddDays(1).AddSeconds(-1)),
                ["anonymous"] = Bool(template, "anonymous"),
                ["adhocParentId"] = template["id"].GetValue<int>(),
            };
            created[$"{Login(call)}/{id}"] = Copy(row);
            State.Changed();
            return Ok(row);
        }
    }
}
