// Replacement of the Tortenix server: the web host on 127.0.0.1 and the calls the app makes (version page,
// server info, the REST service under /Areas/Synchronisation/WcfService/Synchronisation.svc/REST/, and the
// files under /Daten/). Started by Program or in-process by tests through StartAsync.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace TortenixServer
{
    public sealed class ServerHost : IDisposable, IAsyncDisposable
    {
        public const string RestPath = "/Areas/Synchronisation/WcfService/Synchronisation.svc/REST";

        private readonly WebApplication app;
        private bool stopped;

        private ServerHost(WebApplication app, string baseUrl, ServerState state)
        {
            this.app = app;
            BaseUrl = baseUrl;
            DataDir = state.DataDir;
            StateDir = state.StateDir;
        }

        /// <summary>The server root the app is given as its server URL, e.g. http://127.0.0.1:5080 (no trailing slash).</summary>
        public string BaseUrl { get; }
        public string DataDir { get; }
        public string StateDir { get; }

        /// <summary>Starts the server on 127.0.0.1:port (0 = a free port); data defaults to the Data folder beside the program, state to a new temp folder.</summary>
        public static async Task<ServerHost> StartAsync(int port = 0, string dataDir = null, string stateDir = null)
        {
            var state = new ServerState(Path.GetFullPath(dataDir ?? Path.Combine(AppContext.BaseDirectory, "Data")),
                Path.GetFullPath(stateDir ?? Path.Combine(Path.GetTempPath(), "TortenixServer-" + Guid.NewGuid().ToString("N"))));
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options =>
            {
                options.Listen(IPAddress.Loopback, port);
                options.Limits.MaxRequestBodySize = null;
            });
            var app = builder.Build();
            app.Use(async (context, next) =>
            {
                string path = context.Request.Path.Value ?? "";
                // A server root typed with a trailing slash gives paths like //Areas/...
                context.Request.Path = Regex.Replace(path, "/{2,}", "/");
                await next();
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} {context.Request.Method} {path}{context.Request.QueryString} -> {context.Response.StatusCode}");
            });
            app.UseRouting();
            Map(app, state);
            await app.StartAsync();
            string url = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/');
            Console.WriteLine($"Tortenix server listening on {url} (data {state.DataDir}, state {state.StateDir})");
            return new ServerHost(app, url, state);
        }

        private static IResult Json(object value) => Results.Text(JsonSerializer.Serialize(value, ServerState.Json), "application/json; charset=utf-8");

        private static IResult Raw(string text) => Results.Text(text, "text/plain; charset=utf-8");

        private static int Int(string value) => int.TryParse(value, out int v) ? v : 0;

        private static void Map(WebApplication app, ServerState state)
        {
            app.MapGet("/About/About/Info", () => Results.Content(
                // The app parses the page up to its last </ul> as XML and closes two <div> itself.
                "<div class=\"page\"><div class=\"about\"><h2>Tortenix Server</h2>" +
                $"<ul><li><span id=\"lbllblVersion\">Version</span></li><li>{WebUtility.HtmlEncode(state.Settings.Version)}</li></ul></div></div>",
                "text/html; charset=utf-8"));
            app.MapGet("/api/server/GetServerInfo", () => Json(new { state.Settings.Google2FA }));

            var rest = app.MapGroup(RestPath);
            rest.MapGet("/CheckBenutzerMitResponse", (string username, string passwort) => Json(state.CheckUser(username, passwort)));
            rest.MapGet("/CheckBenutzer", (string username, string passwort) => Raw(state.CheckUserOld(username, passwort) ? "true" : "false"));
            rest.MapGet("/CheckBenutzerMit2FA", (string username, string passwort, string authCode) => Json(state.CheckUser(username, passwort, authCode ?? "")));
            rest.MapPost("/OfflineDatenServiceInitRest", (InitRequest request) => Json(state.Init(request)));
            rest.MapGet("/GetOfflineDatenRestService", (string username, string passwort, string idSyncServer, string startposition, string anzahlByte) =>
            {
                var (data, done) = state.Chunk(username, passwort, Int(idSyncServer), Int(startposition), Int(anzahlByte));
                return Json(new { GetOfflineDatenRestServiceResult = new { Data = data, Fertig = done } });
            });
            rest.MapGet("/OfflineDatenServiceInitRestNew", (string username, string passwort, string syncArt) => Json(new
            {
                OfflineDatenServiceInitRestNewResult = new { SyncServerID = state.InitUpload(username, passwort, Int(syncArt)), OptionenSyncInit = new object[0] }
            }));
            rest.MapPost("/WriteOfflineDatenServiceSendRestData", (WriteRequest request) => Json(new { Fehlercode = state.Append(request) }));
            rest.MapGet("/WriteOfflineDatenServiceEndNew", (string username, string passwort, string idSyncServer) => Json(state.End(username, passwort, Int(idSyncServer))));
            rest.MapGet("/WriteOfflineDatenServiceEnd", (string username, string passwort, string idSyncServer) => Json(state.End(username, passwort, Int(idSyncServer))));
            rest.MapGet("/PasswortReset", (string username) => Json(new { PasswortResetResult = state.ResetPassword(username) }));
            rest.MapGet("/ChangePasswort", (string username, string passwortOld, string passwortdNew) => Raw(state.ChangePassword(username, passwortOld, passwortdNew).ToString()));
            rest.MapPost("/SendEMail", (MailRequest request) => Json(state.SendMail(request)));
            rest.MapGet("/GetPruefbericht", (string username, string passwort, string prueflistenNummern) => Json(state.Report(username, passwort, prueflistenNummern)));
            rest.MapGet("/GetDatumSyncEmpfehlung", (string username, string passwort) => Json(state.SyncRecommendation(username, passwort)));
            rest.MapGet("/GetProgrammVersion", (string username, string passwort) => Json(state.ProgramVersion(username, passwort)));

            app.MapGet("/Daten/{folder}/{file}", (string folder, string file) =>
            {
                var bytes = folder.Equals("Sync", StringComparison.OrdinalIgnoreCase) || folder.Equals("Berichte", StringComparison.OrdinalIgnoreCase)
                    ? state.ReadFile(folder, file) : null;
                return bytes == null ? Results.NotFound()
                    : Results.Bytes(bytes, file.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? "application/pdf" : "application/zip");
            });
        }

        public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

        public async Task StopAsync()
        {
            if (stopped)
                return;
            stopped = true;
            await app.StopAsync();
            await app.DisposeAsync();
        }

        public ValueTask DisposeAsync() => new ValueTask(StopAsync());

        public void Dispose() => StopAsync().GetAwaiter().GetResult();
    }
}
