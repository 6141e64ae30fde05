// Replacement of the Tortenix server: what it knows (settings, users, master data from the data folder) and
// what it keeps (sync sessions in memory; checklists, changed users, reports, logs and the mail outbox in the
// state folder), with the work behind each call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Xml.Linq;

namespace TortenixServer
{
    public sealed class Settings
    {
        public string Version { get; set; } = "5.7.0.0";
        public bool Google2FA { get; set; }
        public string ProgrammVersion { get; set; } = "5.7.0.0";
    }

    public sealed class User
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public bool TwoFactor { get; set; }
        public string Code { get; set; }
        public int FirstLoginStatus { get; set; }
        public string Email { get; set; }
        public DateTime PasswordChanged { get; set; }
    }

    public sealed class ChecklistStore
    {
        public int NextPk { get; set; } = 1001;
        public int NextPl { get; set; } = 100001;
        public int NextSub { get; set; } = 500001;
        public int NextLog { get; set; } = 1;
        public DateTime LastUpload { get; set; }
        public List<Row> Items { get; set; } = new List<Row>();
    }

    public sealed class InitRequest
    {
        public string username { get; set; }
        public string passwort { get; set; }
        public int syncArt { get; set; }
        public string prueflistennummerBereitsVorhandenMitDatum { get; set; }
        public string idFilialStringBeiPrueflistenSyncZuClient { get; set; }
        public bool vergangenheitDerFilialenImportieren { get; set; }
        public bool unbearbeiteteChecklistenSynchronisieren { get; set; }
    }

    public sealed class WriteRequest
    {
        public string username { get; set; }
        public string passwort { get; set; }
        public string dataSerialized { get; set; }
        public int idSyncServer { get; set; }
    }

    public sealed class MailRequest
    {
        public string username { get; set; }
        public string passwort { get; set; }
        public string emailTo { get; set; }
        public string emailCC { get; set; }
        public string emailBCC { get; set; }
        public string subject { get; set; }
        public string body { get; set; }
        public string attachmentName { get; set; }
        public string attachment { get; set; }
    }

    public sealed class ServerState
    {
        private sealed class Session
        {
            public int Art;
            public string User;
            public string SyncData;
            public StringBuilder Upload = new StringBuilder();
        }

        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        private readonly object gate = new object();
        private readonly Dictionary<int, Session> sessions = new Dictionary<int, Session>();
        private readonly List<User> users;
        private readonly ChecklistStore store;
        private int nextSyncId = 1;
        private int mailCount;

        public ServerState(string dataDir, string stateDir)
        {
            DataDir = dataDir;
            StateDir = stateDir;
            foreach (string dir in new[] { "Sync", "Berichte", "Outbox", "Logs" })
                Directory.CreateDirectory(Path.Combine(stateDir, dir));
            Settings = Load<Settings>(Path.Combine(dataDir, "settings.json")) ?? new Settings();
            users = Load<List<User>>(Path.Combine(stateDir, "users.json")) ?? Load<List<User>>(Path.Combine(dataDir, "users.json")) ?? new List<User>();
            store = Load<ChecklistStore>(Path.Combine(stateDir, "checklists.json")) ?? new ChecklistStore();
        }

        public string DataDir { get; }
        public string StateDir { get; }
        public Settings Settings { get; }

        private static T Load<T>(string path) where T : class =>
            File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), Json) : null;

        private void Save(string name, object value) =>
            File.WriteAllText(Path.Combine(StateDir, name), JsonSerializer.Serialize(value, Json));

        private User Login(string name, string password)
        {
            lock (gate)
                return users.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase) && u.Password == password);
        }

        /// <summary>WertInt of an option of the general profile (OptionenWeb Status 3).</summary>
        private int Option(string name)
        {
            int profile = SyncFiles.Int(SyncFiles.Rows(DataDir, "OptionenWeb").FirstOrDefault(r => SyncFiles.Int(r, "Status") == 3), "id");
            return SyncFiles.Int(SyncFiles.Rows(DataDir, "OptionenWebPos").FirstOrDefault(r =>
                SyncFiles.Int(r, "IDOptionenWeb") == profile && SyncFiles.Get(r, "Bezeichnung") == name), "WertInt");
        }

        /// <summary>CheckBenutzerMitResponse / CheckBenutzerMit2FA (code given: checked when the user has two-factor login on).</summary>
        public object CheckUser(string name, string password, string code = null)
        {
            var user = Login(name, password);
            bool ok = user != null && (code == null || !user.TwoFactor || user.Code == code);
            return new { FirstLoginStatus = user?.FirstLoginStatus ?? 0, PasswortAenderungsZwang = ok && Option("PasswortAenderungsZwang") != 0, LoginOk = ok };
        }

        public bool CheckUserOld(string name, string password) => Login(name, password) != null;

        /// <summary>OfflineDatenServiceInitRest: a new sync id; for art 1, 2 and 4 the zip of that phase is built now.</summary>
        public int Init(InitRequest request)
        {
            var user = Login(request.username, request.passwort);
            if (user == null)
                return -1;
            if (request.syncArt != 1 && request.syncArt != 2 && request.syncArt != 4 && request.syncArt != 5)
                return -2;
            lock (gate)
            {
                int id = nextSyncId++;
                var session = new Session { Art = request.syncArt, User = user.Name };
                if (request.syncArt != 5)
                {
                    var files = request.syncArt == 1 ? SyncFiles.IdLists(DataDir, store.Items.Select(pk => pk.Int("ID")))
                        : request.syncArt == 2 ? SyncFiles.MasterData(DataDir, PatchUser)
                        : SyncFiles.Checklists(SelectChecklists(request));
                    string zipName = (request.syncArt == 1 ? "Loeschinfo_" : request.syncArt == 2 ? "Stammdaten_" : "Pruefungen_") + id + ".zip";
                    File.WriteAllBytes(Path.Combine(StateDir, "Sync", zipName), SyncFiles.Zip(files));
                    session.SyncData = JsonSerializer.Serialize(new
                    {
                        Daten = files.Keys.Select(f => new Dictionary<string, string> { { Path.GetFileNameWithoutExtension(f), f } }).ToList(),
                        StartPosition = 0,
                        EndPosition = 0,
                        Fehlercode = 0,
                        Datenbankversion = 1.0,
                        Programmversion = Settings.ProgrammVersion,
                        DateiNameZipDatei = zipName,
                        ZipDateiBinaer = (string)null
                    }, Json);
                }
                sessions[id] = session;
                return id;
            }
        }

        /// <summary>The user's own SyAnm row carries the first-login state and password date the server holds.</summary>
        private void PatchUser(string table, XElement row)
        {
            var user = table == "SyAnm" ? users.FirstOrDefault(u => string.Equals(u.Name, SyncFiles.Get(row, "Aname"), StringComparison.OrdinalIgnoreCase)) : null;
            if (user == null)
                return;
            row.SetElementValue("FirstLoginStatus", user.FirstLoginStatus);
            if (user.PasswordChanged > DateTime.MinValue)
                row.SetElementValue("DatePWChanged", user.PasswordChanged.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Art 4: the checklists of the asked stores (all stores when none are named) the app does not hold yet:
        /// with history all of them, sent as history (-12); with unprocessed checklists those still open (0).
        /// </summary>
        private List<(Row, int)> SelectChecklists(InitRequest request)
        {
            var stores = (request.idFilialStringBeiPrueflistenSyncZuClient ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
            var held = (request.prueflistennummerBereitsVorhandenMitDatum ?? "").Split('#', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split(';')[0].Trim()).ToList();
            var result = new List<(Row, int)>();
            foreach (var pk in store.Items)
            {
                if ((stores.Count > 0 && !stores.Contains(pk.Get("IDFi"))) || held.Contains(pk.Get("ID")))
                    continue;
                bool open = pk.Int("Status") == 0;
                if (request.unbearbeiteteChecklistenSynchronisieren && open)
                    result.Add((pk, 0));
                else if (request.vergangenheitDerFilialenImportieren)
                    result.Add((pk, -12));
            }
            return result;
        }

        /// <summary>OfflineDatenServiceInitRestNew (art 3, checklist upload).</summary>
        public int InitUpload(string name, string password, int art)
        {
            var user = Login(name, password);
            if (user == null)
                return -1;
            if (art != 3)
                return -2;
            lock (gate)
            {
                int id = nextSyncId++;
                sessions[id] = new Session { Art = art, User = user.Name };
                return id;
            }
        }

        private Session Find(string name, string password, int id)
        {
            var user = Login(name, password);
            lock (gate)
                return user != null && sessions.TryGetValue(id, out var s) && s.User == user.Name ? s : null;
        }

        /// <summary>GetOfflineDatenRestService: the slice of the session's SyncData JSON.</summary>
        public (string Data, bool Fertig) Chunk(string name, string password, int id, int start, int count)
        {
            string json = Find(name, password, id)?.SyncData ?? "";
            if (start >= json.Length || count <= 0)
                return ("", true);
            int length = Math.Min(count, json.Length - start);
            return (json.Substring(start, length), start + length >= json.Length);
        }

        /// <summary>WriteOfflineDatenServiceSendRestData: appends the slice to the session's upload.</summary>
        public int Append(WriteRequest request)
        {
            var session = Find(request.username, request.passwort, request.idSyncServer);
            if (session == null || (session.Art != 3 && session.Art != 5))
                return 1;
            lock (gate)
                session.Upload.Append(request.dataSerialized);
            return 0;
        }

        /// <summary>WriteOfflineDatenServiceEnd(New): reads the joined upload and stores checklists (art 3) or logs (art 5).</summary>
        public object End(string name, string password, int id)
        {
            var session = Find(name, password, id);
            if (session == null || (session.Art != 3 && session.Art != 5))
                return new { Fehlercode = 1, DatenApp = (object)null };
            lock (gate)
            {
                sessions.Remove(id);
                try
                {
                    byte[] zip = null;
                    using (var doc = JsonDocument.Parse(session.Upload.ToString()))
                        if (doc.RootElement.TryGetProperty("ZipDateiBinaer", out var binary) && binary.ValueKind == JsonValueKind.String)
                            zip = binary.GetBytesFromBase64();
                    var docs = SyncFiles.Unzip(zip);
                    var map = session.Art == 3 ? StoreChecklists(docs) : StoreLogs(id, docs);
                    return new { Fehlercode = 0, DatenApp = map };
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Upload " + id + " rejected: " + ex.Message);
                    return new { Fehlercode = 2, DatenApp = (object)null };
                }
            }
        }

        /// <summary>
        /// Each &lt;localId&gt;Checkliste.xml becomes a stored checklist: a known server id or ClGuid replaces the
        /// stored one, otherwise it gets a new id; its rows get server ids. Answers local to server ids.
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> StoreChecklists(List<(string Name, XDocument Doc)> docs)
        {
            var pkMap = new Dictionary<string, int>();
            var plMap = new Dictionary<string, int>();
            foreach (var (_, doc) in docs)
            {
                var pk = Row.Parse(doc.Root);
                int idServer = pk.Int("IdServer");
                string guid = pk.Get("ClGuid");
                var old = store.Items.FirstOrDefault(x => idServer > 0 && x.Int("ID") == idServer)
                    ?? store.Items.FirstOrDefault(x => Guid.TryParse(guid, out var g) && g != Guid.Empty && x.Get("ClGuid") == guid);
                int serverPk = old?.Int("ID") ?? store.NextPk++;
                pkMap[pk.Get("ID")] = serverPk;
                pk.Set("ID", serverPk);
                pk.Set("IdServer", serverPk);
                foreach (var pl in pk.List("Pl"))
                {
                    int plServer = pl.Int("IdServer");
                    int serverPl = old != null && plServer > 0 && old.List("Pl").Any(x => x.Int("ID") == plServer) ? plServer : store.NextPl++;
                    plMap[pl.Get("ID")] = serverPl;
                    pl.Set("ID", serverPl);
                    pl.Set("IdServer", serverPl);
                    pl.Set("IDPk", serverPk);
                    foreach (var sub in pl.List("PL_TB").Concat(pl.List("PLAnhang")))
                    {
                        sub.Set("id", store.NextSub++);
                        sub.Set("IDPL", serverPl);
                    }
                }
                foreach (var field in pk.List("PKZusatzfelder"))
                {
                    field.Set("id", store.NextSub++);
                    field.Set("IDPK", serverPk);
                }
                if (old != null)
                    store.Items.Remove(old);
                store.Items.Add(pk);
            }
            store.LastUpload = DateTime.UtcNow;
            Save("checklists.json", store);
            return new Dictionary<string, Dictionary<string, int>> { { "PK", pkMap }, { "PL", plMap } };
        }

        /// <summary>Keeps the uploaded log tables and gives each log row a server id.</summary>
        private Dictionary<string, Dictionary<string, int>> StoreLogs(int id, List<(string Name, XDocument Doc)> docs)
        {
            var map = new Dictionary<string, int>();
            foreach (var (fileName, doc) in docs)
            {
                doc.Save(Path.Combine(StateDir, "Logs", id + "_" + fileName));
                foreach (var row in doc.Root.Elements().Where(e => e.HasElements && e.Name.LocalName != "schema"))
                    if (SyncFiles.Get(row, "ID") != "")
                        map[SyncFiles.Get(row, "ID")] = store.NextLog++;
            }
            Save("checklists.json", store);
            return new Dictionary<string, Dictionary<string, int>> { { "Log", map } };
        }

        /// <summary>PasswortReset: a new password, mailed to the user, and the first-login state that forces a change.</summary>
        public object ResetPassword(string name)
        {
            lock (gate)
            {
                var user = users.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));
                if (user == null)
                    return new { Message = "Benutzer nicht gefunden.", Ok = false };
                user.Password = Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant();
                user.FirstLoginStatus = 1;
                Save("users.json", users);
                WriteMail(user.Email, "", "", "Tortenix: neues Passwort", "Ihr neues Passwort lautet: " + user.Password, null, null);
                return new { Message = "Ein neues Passwort wurde an " + user.Email + " gesendet.", Ok = true };
            }
        }

        /// <summary>ChangePasswort: 0 = changed, 1 = unknown user or wrong old password, 2 = empty new password.</summary>
        public int ChangePassword(string name, string oldPassword, string newPassword)
        {
            var user = Login(name, oldPassword);
            if (user == null)
                return 1;
            if (string.IsNullOrEmpty(newPassword))
                return 2;
            lock (gate)
            {
                user.Password = newPassword;
                user.FirstLoginStatus = 0;
                user.PasswordChanged = DateTime.Now;
                Save("users.json", users);
            }
            return 0;
        }

        /// <summary>SendEMail: the mail and its attachment go into the outbox; answers "ok" or the error text.</summary>
        public string SendMail(MailRequest mail)
        {
            if (Login(mail.username, mail.passwort) == null)
                return "Benutzer oder Passwort ungültig.";
            byte[] attachment;
            try
            {
                attachment = string.IsNullOrEmpty(mail.attachment) ? null : Convert.FromBase64String(mail.attachment);
            }
            catch (FormatException)
            {
                return "Anhang ungültig.";
            }
            lock (gate)
                WriteMail(mail.emailTo, mail.emailCC, mail.emailBCC, mail.subject, mail.body, mail.attachmentName, attachment);
            return "ok";
        }

        private void WriteMail(string to, string cc, string bcc, string subject, string body, string attachmentName, byte[] attachment)
        {
            string dir = Path.Combine(StateDir, "Outbox", DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + "-" + ++mailCount);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "mail.txt"),
                $"To: {to}\nCc: {cc}\nBcc: {bcc}\nSubject: {subject}\nAttachment: {attachmentName}\n\n{body}\n");
            if (attachment != null)
                File.WriteAllBytes(Path.Combine(dir, Path.GetFileName(attachmentName ?? "") is string n && n != "" ? n : "attachment.bin"), attachment);
        }

        /// <summary>GetPruefbericht: writes a PDF of the asked stored checklists; answers its path under /Daten/Berichte/.</summary>
        public object Report(string name, string password, string serverIds)
        {
            var none = new List<string>();
            if (Login(name, password) == null)
                return new { Status = 1, ErrorMessage = "Benutzer oder Passwort ungültig.", OutputFileName = none, TemplateFileName = none };
            var ids = (serverIds ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
            List<Row> checklists;
            lock (gate)
                checklists = ids.Select(id => store.Items.FirstOrDefault(pk => pk.Get("ID") == id)).ToList();
            if (ids.Count == 0 || checklists.Contains(null))
                return new { Status = 1, ErrorMessage = "Prüfliste nicht gefunden: " + (serverIds ?? ""), OutputFileName = none, TemplateFileName = none };
            string file = "Pruefbericht_" + string.Join("_", ids) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + ".pdf";
            PdfReport.Write(Path.Combine(StateDir, "Berichte", file), PdfReport.Lines(DataDir, checklists));
            return new { Status = 0, ErrorMessage = "", OutputFileName = new List<string> { "/Daten/Berichte/" + file }, TemplateFileName = new List<string> { "Pruefbericht" } };
        }

        /// <summary>GetDatumSyncEmpfehlung: the last change of the master data or of the stored checklists.</summary>
        public string SyncRecommendation(string name, string password)
        {
            if (Login(name, password) == null)
                return "";
            var last = Directory.GetFiles(DataDir, "*.xml").Select(File.GetLastWriteTimeUtc).DefaultIfEmpty(DateTime.MinValue).Max();
            lock (gate)
                if (store.LastUpload > last)
                    last = store.LastUpload;
            return last.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        public string ProgramVersion(string name, string password) => Login(name, password) == null ? "" : Settings.ProgrammVersion;

        /// <summary>A file the server made (sync zip, report) under the state folder, or null.</summary>
        public byte[] ReadFile(string folder, string name)
        {
            string path = Path.Combine(StateDir, folder, Path.GetFileName(name));
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllBytes(path) : null;
        }
    }
}
