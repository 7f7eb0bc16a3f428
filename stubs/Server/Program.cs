// Stand-in for the company's SAM server: the one endpoint the app talks to, the routing table and
// the helpers the handlers share. Every answer is computed from data.json (read at start) and from
// what the app uploaded before (the state file); nothing is a canned reply.
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using SamServer;

var builder = WebApplication.CreateBuilder(args);
// The system URL the user types is http://127.0.0.1, so the default is port 80; --urls or
// ASPNETCORE_URLS choose another address, which the app keeps, port and all, after login.
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:80");
}
builder.Logging.SetMinimumLevel(LogLevel.Warning);

var app = builder.Build();
Sam.Load();
app.MapPost(Sam.Endpoint, Sam.Handle);
// Module files may serve paths of their own beside auth.php (public static void MapEndpoints(WebApplication)).
foreach (var map in typeof(Sam).Assembly.GetTypes().Select(t => t.GetMethod("MapEndpoints", BindingFlags.Public | BindingFlags.Static)).Where(m => m != null))
{
    map.Invoke(null, new object[] { app });
}
app.Use((context, next) => context.Request.Path.Value?.Contains(Trainings.ExecutionPath + "/") == true ? Trainings.ExecutionPage(context) : next());
app.Lifetime.ApplicationStarted.Register(() =>
    Console.WriteLine($"SAM stand-in on {string.Join(", ", app.Urls)}{Sam.Endpoint}; data {Sam.DataFile}; state {Sam.State.File}"));
app.Run();

namespace SamServer
{
    /// <summary>One request as the handlers see it.</summary>
    public sealed class Call
    {
        public string Module { get; init; }
        public string Action { get; init; }
        public IFormCollection Form { get; init; }
        public IHeaderDictionary Headers { get; init; }
        /// <summary>The system entry of data.json named by the QUAVETIX-HOST header.</summary>
        public JsonObject System { get; init; }
        /// <summary>The account behind SAM-TOKEN-USER; null on routes that need no user token.</summary>
        public JsonObject User { get; set; }
        public string Token { get; set; }

        public string this[string field] => Form?[field].ToString() ?? string.Empty;

        /// <summary>The first value of a request header (one is repeated by the app), empty when missing.</summary>
        public string Header(string name) => Headers[name].FirstOrDefault() ?? string.Empty;
    }

    /// <summary>HTTP status and JSON body of an answer, or the bytes of a file.</summary>
    public sealed record Reply(int Status, JsonNode Body, byte[] File = null);

    public sealed record Route(Func<Call, Reply> Handler, bool Open);

    public static class Sam
    {
        public const string Endpoint = "/libs/sam/mobile/auth.php";
        private const string SystemTokenSalt = "SYSTEM_TOKEN_SALT_PLACEHOLDER";

        /// <summary>
        /// The routing table: "MODULE action" (or "MODULE" for requests without an action) to its
        /// handler. Open routes need no user token. Later modules add rows here.
        /// </summary>
        private static readonly Dictionary<string, Route> Routes = new()
        {
            ["Ping"] = Open(Account.Ping),
            ["Login_Url"] = Open(Account.CheckUrl),
            ["Admin_Label getAll"] = Open(Account.Labels),
            ["Login_Login"] = Open(Account.Login),
            ["Login_PasswordResetController reset"] = Open(Account.ResetPassword),
            ["User_Userrights"] = User(Account.UserRights),
            ["Login_Password getPoliciesAndConditions"] = User(Account.PasswordPolicies),
            ["Login_Password changePassword"] = User(Account.ChangePassword),
            ["Device replace"] = User(Account.RegisterDevice),
            ["Device revoke"] = User(Account.RevokeDevice),
            ["Place_Place getAll"] = User(BaseData.Places),
            ["Place_Place getConfiguration"] = User(BaseData.PlaceConfiguration),
            ["Organisation_Tree getAll"] = User(BaseData.Organisations),
            ["User_Users getAll"] = User(BaseData.Users),
            ["Admin_Organisation getAllowedOrgs"] = User(BaseData.AllowedOrganisations),
            ["Admin_Role getAll"] = User(BaseData.Roles),
            ["Measure_ReadOnlyFields get"] = User(BaseData.MeasureReadOnlyFields),
            ["Dashboard_Dashboard loadAll"] = User(BaseData.Dashboard),
            ["CommunicationCenter_Tasks get"] = User(BaseData.Tasks),
            ["CommunicationCenter_Count get"] = User(BaseData.TaskCount),
        };

        private static readonly object Gate = new();

        public static string DataFile { get; private set; }
        public static JsonObject Data { get; private set; }
        /// <summary>When data.json was last changed; the ptaEffective of the records it holds.</summary>
        public static string DataDate { get; private set; }
        public static Store State { get; private set; }

        private static Route Open(Func<Call, Reply> handler) => new(handler, true);

        private static Route User(Func<Call, Reply> handler) => new(handler, false);

        /// <summary>Adds a row to the routing table; module files call it from their RegisterRoutes().</summary>
        public static void Add(string key, Func<Call, Reply> handler, bool open = false) => Routes[key] = new Route(handler, open);

        public static void Load()
        {
            var projectDir = typeof(Sam).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .First(a => a.Key == "ProjectDir").Value;
            DataFile = Path.Combine(projectDir, "data.json");
            Data = JsonNode.Parse(File.ReadAllText(DataFile)).AsObject();
            // Each module's data file (data/*.json) adds its own sections.
            var moduleData = Path.Combine(projectDir, "data");
            if (Directory.Exists(moduleData))
            {
                foreach (var file in Directory.GetFiles(moduleData, "*.json").OrderBy(f => f))
                {
                    foreach (var (key, value) in JsonNode.Parse(File.ReadAllText(file)).AsObject().ToList())
                    {
                        if (key == "systemLicenses")
                        {
                            // Module licences switched on for the system that serves every host.
                            var licenses = Objects(Data["systems"]).First(s => Strings(s["hosts"]).Contains("*"))["licenses"].AsArray();
                            foreach (var license in Strings(value).Where(l => !Strings(licenses).Contains(l)))
                            {
                                licenses.Add(license);
                            }

                            continue;
                        }

                        Data[key] = value?.DeepClone();
                    }
                }
            }

            // Each module class adds its rows to the routing table.
            foreach (var register in typeof(Sam).Assembly.GetTypes()
                         .Select(t => t.GetMethod("RegisterRoutes", BindingFlags.Public | BindingFlags.Static))
                         .Where(m => m != null && m.GetParameters().Length == 0))
            {
                register.Invoke(null, null);
            }

            DataDate = Date(File.GetLastWriteTime(DataFile));
            var dataFolder = Environment.GetEnvironmentVariable("QUAVETIX_SERVER_DATA");
            State = new Store(string.IsNullOrWhiteSpace(dataFolder) ? Path.Combine(projectDir, ".state") : dataFolder);
        }

        public static async Task Handle(HttpContext context)
        {
            var request = context.Request;
            var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
            var module = request.Headers["MODULE"].ToString();
            var action = form?["action"].ToString() ?? string.Empty;
            var host = request.Headers["QUAVETIX-HOST"].ToString();

            Reply reply;
            if (string.IsNullOrEmpty(host) || request.Headers["SAM-TOKEN-SYSTEM"].ToString() != SystemToken(host))
            {
                reply = Fail(403, "invalidSystemToken");
            }
            else if (!Routes.TryGetValue($"{module} {action}", out var route) && !Routes.TryGetValue(module, out route))
            {
                reply = Fail(404, "unknownRequest");
            }
            else if (FindSystem(host) is not JsonObject system)
            {
                reply = Fail(404, "unknownSystem");
            }
            else
            {
                var call = new Call { Module = module, Action = action, Form = form, Headers = request.Headers, System = system };
                lock (Gate)
                {
                    try
                    {
                        reply = route.Open ? route.Handler(call) : Authorize(call) ?? route.Handler(call);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                        reply = Fail(500, e.Message);
                    }

                    State.SaveIfChanged();
                }
            }

            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {module} {action} -> {reply.Status}" +
                              (reply.Body?["success"]?.GetValue<bool>() == false ? $" {reply.Body["msg"]}" : string.Empty));
            context.Response.StatusCode = reply.Status;
            if (reply.File != null)
            {
                context.Response.ContentType = "application/octet-stream";
                context.Response.ContentLength = reply.File.Length;
                await context.Response.Body.WriteAsync(reply.File);
                return;
            }

            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(reply.Body.ToJsonString());
        }

        /// <summary>
        /// Resolves SAM-TOKEN-USER to an account; null when the call may go on, else the refusal.
        /// </summary>
        private static Reply Authorize(Call call)
        {
            var token = call.Header("SAM-TOKEN-USER");
            var user = SessionUser(call.System, token);
            if (user == null)
            {
                return Fail(401, "noAccess");
            }

            if (!Bool(call.System, "online"))
            {
                return Fail(503, "systemOffline");
            }

            call.User = user;
            call.Token = token;
            return null;
        }

        /// <summary>
        /// As the app computes it: lowercase hex SHA-1 of the ASCII bytes of salt + host, with one
        /// trailing slash of the host removed.
        /// </summary>
        public static string SystemToken(string host)
        {
            if (host.EndsWith('/'))
            {
                host = host[..^1];
            }

            return Convert.ToHexStringLower(SHA1.HashData(Encoding.ASCII.GetBytes(SystemTokenSalt + host)));
        }

        /// <summary>The system entry whose hosts list the host (without trailing slash), else the one listing "*".</summary>
        private static JsonObject FindSystem(string host)
        {
            host = host.TrimEnd('/');
            var systems = Objects(Data["systems"]).ToList();
            return systems.FirstOrDefault(s => Strings(s["hosts"]).Any(h => string.Equals(h.TrimEnd('/'), host, StringComparison.OrdinalIgnoreCase)))
                   ?? systems.FirstOrDefault(s => Strings(s["hosts"]).Contains("*"));
        }

        /// <summary>The account a user token was handed out to on this system, else null.</summary>
        public static JsonObject SessionUser(JsonObject system, string token)
        {
            var session = string.IsNullOrEmpty(token) ? null : State.Section("tokens")[token];
            return session != null && Str(session, "system") == Str(system, "id") ? FindUser(Str(session, "login")) : null;
        }

        public static JsonObject FindUser(string login) =>
            Objects(Data["users"]).FirstOrDefault(u => string.Equals(Str(u, "login"), login, StringComparison.OrdinalIgnoreCase));

        public static Reply Ok(JsonNode data = null) =>
            new(200, new JsonObject { ["success"] = true, ["msg"] = string.Empty, ["data"] = data });

        /// <summary>A refusal the app reads as a failed request with this message (HTTP 200).</summary>
        public static Reply Soft(string message) =>
            new(200, new JsonObject { ["success"] = false, ["msg"] = message });

        public static Reply Fail(int status, string message) =>
            new(status, new JsonObject { ["success"] = false, ["msg"] = message });

        public static string Date(DateTime time) => time.ToString("yyyy-MM-dd HH:mm:ss");

        public static string Now() => Date(DateTime.Now);

        public static IEnumerable<JsonObject> Objects(JsonNode node) =>
            node is JsonArray array ? array.OfType<JsonObject>() : Enumerable.Empty<JsonObject>();

        public static IEnumerable<string> Strings(JsonNode node) =>
            node is JsonArray array ? array.Where(n => n != null).Select(n => n.ToString()) : Enumerable.Empty<string>();

        public static string Str(JsonNode node, string key) => node?[key]?.ToString() ?? string.Empty;

        public static bool Bool(JsonNode node, string key) => node?[key] is JsonValue value && value.TryGetValue(out bool b) && b;

        public static JsonNode Copy(JsonNode node) => node?.DeepClone();

        public static JsonArray Array(IEnumerable<JsonNode> items) => new(items.ToArray());

        public static string NewToken() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(20));

        public static string Hash(string text) => Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(text)));
    }

    /// <summary>
    /// What the app uploaded and what the server handed out (tokens, changed passwords, failed
    /// logins, devices, ...), one JSON object of named sections kept in state.json of the data
    /// folder. Used under Sam's lock only.
    /// </summary>
    public sealed class Store
    {
        private readonly JsonObject root;
        private bool changed;

        public Store(string folder)
        {
            Directory.CreateDirectory(folder);
            File = Path.Combine(folder, "state.json");
            root = System.IO.File.Exists(File) ? JsonNode.Parse(System.IO.File.ReadAllText(File)).AsObject() : new JsonObject();
        }

        public string File { get; }

        /// <summary>The named section, created when missing; mark changes with Changed().</summary>
        public JsonObject Section(string name) => (root[name] ??= new JsonObject()).AsObject();

        public void Changed() => changed = true;

        public void SaveIfChanged()
        {
            if (!changed)
            {
                return;
            }

            var temp = File + ".tmp";
            System.IO.File.WriteAllText(temp, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            System.IO.File.Move(temp, File, true);
            changed = false;
        }
    }
}
