// Stand-in for the company's voting service beside the SAM server (not auth.php): the app
// registers for a vote with its uuid (POST /app2/vote/client/register) and then shows the vote's
// page (GET /app2/vote/client?uuid=..&client=..) in a web view; the page posts the choice back.
// The app builds these addresses as https://<login host>/..., so the server also listens on
// https port 443 of every host it serves on port 80, with a self-signed certificate made at start
// (the app asks the user once whether to trust it). Data: data/voting.json; what was registered
// and voted is kept in the state sections "voteRegistrations" and "votes".
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Options;
using static SamServer.Sam;

namespace SamServer
{
    public static class Voting
    {
        private static readonly object Gate = new();

        /// <summary>Called from Program.cs before the server starts: the two paths and the https listener.</summary>
        public static void MapEndpoints(WebApplication app)
        {
            var urls = (app.Configuration["urls"] ?? "http://127.0.0.1:80").Split(';', StringSplitOptions.RemoveEmptyEntries);
            var secure = urls.Select(u => new Uri(u)).Where(u => u.Scheme == Uri.UriSchemeHttp && u.Port == 80)
                .Select(u => $"https://{u.Host}:443").ToList();
            if (secure.Count > 0 && !urls.Any(u => u.StartsWith("https:", StringComparison.OrdinalIgnoreCase)))
            {
                var certificate = Certificate(secure.Select(u => new Uri(u).Host));
                app.Services.GetRequiredService<IOptions<KestrelServerOptions>>().Value
                    .ConfigureHttpsDefaults(https => https.ServerCertificate = certificate);
                // Addresses added here replace the configured ones, so both are listed.
                foreach (var url in urls.Concat(secure))
                {
                    app.Urls.Add(url);
                }
            }

            app.MapPost("/app2/vote/client/register", Register);
            app.MapGet("/app2/vote/client", Page);
            app.MapPost("/app2/vote/client", Vote);
        }

        private static JsonObject FindVote(string uuid) =>
            Objects(Data["votes"]).FirstOrDefault(v => Str(v, "uuid") == uuid);

        /// <summary>{success, error, errorMsg}: "voteNotExist" for an unknown uuid, "voteClosed" for a closed vote.</summary>
        private static async Task Register(HttpContext context)
        {
            var form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : null;
            var uuid = form?["voteUuid"].ToString() ?? string.Empty;
            var vote = FindVote(uuid);
            var error = vote == null ? "voteNotExist" : Bool(vote, "open") ? null : "voteClosed";
            lock (Gate)
            {
                if (error == null)
                {
                    var registrations = State.Section("voteRegistrations");
                    registrations[uuid] = (registrations[uuid]?.GetValue<int>() ?? 0) + 1;
                    State.Changed();
                    State.SaveIfChanged();
                }
            }

            Console.WriteLine($"{DateTime.Now:HH:mm:ss} vote register {uuid} -> {error ?? "ok"}");
            await Results.Json(new JsonObject { ["success"] = error == null, ["error"] = error != null, ["errorMsg"] = error ?? string.Empty }).ExecuteAsync(context);
        }

        /// <summary>The vote's question with one button per option, and the count so far.</summary>
        private static IResult Page(HttpContext context)
        {
            var uuid = context.Request.Query["uuid"].ToString();
            var vote = FindVote(uuid);
            if (vote == null)
            {
                return Results.NotFound();
            }

            var counts = State.Section("votes")[uuid] as JsonObject;
            var options = string.Concat(Strings(vote["options"]).Select(o =>
                $"<button name=\"option\" value=\"{WebUtility.HtmlEncode(o)}\">{WebUtility.HtmlEncode(o)}</button> ({counts?[o]?.GetValue<int>() ?? 0})<br>"));
            var html = $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(Str(vote, "title"))}</title></head><body>" +
                       $"<h1>{WebUtility.HtmlEncode(Str(vote, "title"))}</h1><p>{WebUtility.HtmlEncode(Str(vote, "question"))}</p>" +
                       (Bool(vote, "open") ? $"<form method=\"post\"><input type=\"hidden\" name=\"uuid\" value=\"{WebUtility.HtmlEncode(uuid)}\">{options}</form>" : "<p>closed</p>") +
                       "</body></html>";
            return Results.Content(html, "text/html; charset=utf-8");
        }

        /// <summary>Counts one choice of an open vote; the page then shows the new counts.</summary>
        private static async Task Vote(HttpContext context)
        {
            var form = await context.Request.ReadFormAsync();
            var uuid = form["uuid"].ToString();
            var option = form["option"].ToString();
            var vote = FindVote(uuid);
            if (vote == null || !Bool(vote, "open") || !Strings(vote["options"]).Contains(option))
            {
                await Results.BadRequest().ExecuteAsync(context);
                return;
            }

            lock (Gate)
            {
                var counts = (State.Section("votes")[uuid] ??= new JsonObject()).AsObject();
                counts[option] = (counts[option]?.GetValue<int>() ?? 0) + 1;
                State.Changed();
                State.SaveIfChanged();
            }

            await Results.Redirect($"/app2/vote/client?uuid={Uri.EscapeDataString(uuid)}").ExecuteAsync(context);
        }

        /// <summary>A self-signed certificate for the hosts (IP addresses or names), valid for a year.</summary>
        private static X509Certificate2 Certificate(IEnumerable<string> hosts)
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=quaveTix SAM stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            foreach (var host in hosts.Distinct())
            {
                if (IPAddress.TryParse(host, out var address))
                {
                    names.AddIpAddress(address);
                }
                else
                {
                    names.AddDnsName(host);
                }
            }

            request.CertificateExtensions.Add(names.Build());
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }
    }
}
