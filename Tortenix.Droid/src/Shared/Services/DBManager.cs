/*
 * Reads records from the main SQLite connection tortenixDB through sqlite-net queries and shapes
 * them into table objects, models and view models. The query methods take the shared locker,
 * reopen tortenixDB when it is null, build their SQL, and then issue a second query per row to
 * attach descriptions in the session's content language. All errors go into the shared taskResult
 * field and are passed to TaskResultHandling, which reports them and resets the field. After an
 * error, methods return either null or the rows built so far. The constructor resolves the session
 * service and opens the local users database before any query runs.
 */
using FlexCel.Render;
using Newtonsoft.Json;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Enums;
using Tortenix.Core.Utils.Settings;
using Tortenix.Core.ViewModels;
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;

namespace Tortenix.Shared.Services
{
    public sealed partial class DBManager : IDatabaseService
    {
        /// <summary>
        /// Main data connection, opened lazily: every query method calls ReopenTortenixDatabase
        /// first whenever this is null.
        /// </summary>
        SQLiteConnection tortenixDB;
        /// <summary>
        /// Second connection, set up once by the constructor through InitLocalUsersDB.
        /// </summary>
        SQLiteConnection localUsersDB;
        private readonly ISessionService sessionService;

        private string tortenixDBConnectionString;
        private string localUserDBConnectionString;

        #region private members
        /// <summary>
        /// Error state shared by all methods: SetError records a failure here, and
        /// TaskResultHandling hands it to the exception handler and then replaces it.
        /// </summary>
        private TaskResult<bool> taskResult = new TaskResult<bool>();

        private readonly List<string> ckForeignKeys = new List<string>()
        {
            "rv", "pt", "lt", "ab", "bk", "vl", "md"
        };

        private readonly List<string> clForeignKeys = new List<string>()
        {
            "ck", "fr"
        };

        private readonly List<string> pkForeignKeys = new List<string>()
        {
           "rv", "pt", "lt", "ab", "fi", "bk", "vl", "md", "risikoergebniskopf"
        };

        private void TaskResultHandling(bool printException = false, bool showMessgeBox = true, bool confirm = false, Action okClicked = null, Action cancelClicked = null, bool rethrowException = false)
        {
            // The handler is resolved from the MvvmCross container on every call and is not
            // cached, so it only has to be registered by the time the first result is handled.
            MvvmCross.Mvx.IoCProvider.Resolve<IExceptionHandler>().TaskResultHandling(taskResult, printException, showMessgeBox, confirm, okClicked, cancelClicked, rethrowException);
            // A fresh instance means an error that was already reported does not carry over into
            // the next method's result.
            taskResult = new TaskResult<bool>();
        }
        #endregion

        /// <summary>
        /// Blocks the calling thread for the given time. Any exception is recorded, and
        /// TaskResultHandling runs afterwards whether or not the sleep failed.
        /// </summary>
        public void Sleep(TimeSpan time)
        {
            try
            {
                System.Threading.Thread.Sleep(time);
            }
            catch (Exception e)
            {
                taskResult.SetError(ErrorCode.Undefined, e);
            }


            TaskResultHandling();
        }

        public DBManager()
        {
            try
            {
                // Resolved before the database is opened because later queries read
                // IDContentLanguage from it. If this throws, the field stays null and the
                // constructor still completes.
                sessionService = MvvmCross.Mvx.IoCProvider.Resolve<ISessionService>();

                // On a freshly built instance this field has no initializer and is still null, so
                // InitLocalUsersDB runs for every new DBManager.
                if (localUsersDB == null)
                {
                    InitLocalUsersDB();
                }
            }
            catch (Exception e)
            {
                taskResult.SetError(ErrorCode.Undefined, e);
            }


            // Failures during construction are reported here and are not thrown, so callers always
            // get an instance back.
            TaskResultHandling();
        }

        /// <summary>
        /// Returns additional fields, optionally limited by the IDPK and/or IDCK entries in idDic,
        /// each with its descriptions in the content language. It returns null on any error.
        /// </summary>
        public List<Zusatzfelder> GetZusatzfelder(bool pkeinschraenkungVerwenden = false, bool ckeinschraenkungVerwenden = false, Dictionary<string, int> idDic = null)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<Zusatzfelder> zusatz = null;

                try
                {
                    var c = new object[] { };
                    string query = "SELECT * FROM Zusatzfelder";

                    // The filter is picked by the first matching branch. Both flags plus both keys
                    // give the intersection of the PK and CK assignments. For example, both flags
                    // set but idDic holding only IDPK = 5 falls through to the PK-only filter
                    // "IDPK = 5". With no usable flag/key pair, every row is returned.
                    if (pkeinschraenkungVerwenden && ckeinschraenkungVerwenden && idDic != null && idDic.ContainsKey("IDPK") && idDic.ContainsKey("IDCK"))
                    {
                        // The ids come from a Dictionary<string,int>, so only integers are
                        // concatenated into the SQL text.
                        query = query + " WHERE ID in (SELECT IDZusatzfelder FROM PKZusatzfelder WHERE IDPK = " + idDic["IDPK"]
                            + ") and ID in (SELECT IDZusatzfelder FROM CKZusatzfelder WHERE IDCK = " + idDic["IDCK"] + ")";
                    }
                    else if (pkeinschraenkungVerwenden && idDic != null && idDic.ContainsKey("IDPK"))
                    {
                        query = query + " WHERE ID in (SELECT IDZusatzfelder FROM PKZusatzfelder WHERE IDPK = " + idDic["IDPK"] + ")";
                    }
                    else if (ckeinschraenkungVerwenden && idDic != null && idDic.ContainsKey("IDCK"))
                    {
                        query = query + " WHERE ID in (SELECT IDZusatzfelder FROM CKZusatzfelder WHERE IDCK = " + idDic["IDCK"] + ")";
                    }
                    // If the connection is still null after reopening, zusatz is null, the loop
                    // below throws, and the catch turns this into a null return.
                    zusatz = tortenixDB?.Query<Zusatzfelder>(query, c);
                    foreach (Zusatzfelder item in zusatz)
                    {
                        // This runs one extra query per field. Only Bezeichnung is selected, so
                        // the other columns of the description rows keep their defaults.
                        item.Zusatzfelder_Bez = tortenixDB?.Query<Zusatzfelder_Bez>("SELECT Bezeichnung FROM Zusatzfelder_Bez WHERE IDZusatzfelder=" + item.id + " AND IDSk=" + sessionService.IDContentLanguage, c);
                    }
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.Undefined, e);
                    TaskResultHandling();
                    return null;
                }

                return zusatz;
            }
        }

        /// <summary>
        /// Builds one view model per additional field for the given PK. Risk values are looked up
        /// by idFi, and the list is sorted by the first description. On an error, the fields
        /// completed so far are still returned.
        /// </summary>
        public List<AdditionalFieldViewModel> CreateAdditionalFieldViewModel(int idFi, int idPk, bool pkeinschraenkungVerwenden = false)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<Zusatzfelder> zusatz = null;
                List<AdditionalFieldViewModel> vmList = new List<AdditionalFieldViewModel>();
                try
                {
                    // Only these three columns are loaded, because the per-field logic below needs
                    // nothing else from Zusatzfelder.
                    string query = "SELECT id, IDRisiko, IDRMKonfiguration FROM Zusatzfelder";

                    if (pkeinschraenkungVerwenden)
                    {
                        if (AppSettings.ServerVersion >= new Version("5.2.0.0"))
                        {
                            // In SQL, AND binds tighter than OR, so each IDPK test is paired with
                            // its own Art value. Together they keep input fields and risk-result
                            // fields of this PK.
                            query = query + " WHERE ID in (SELECT IDZusatzfelder FROM PKZusatzfelder WHERE IDPK = " + idPk + " AND Art = " + (int)Field.Type.EingabeFeld + " OR IDPK = " + idPk + " And Art = " + (int)Field.Type.Risikoergebnis + ")";
                        }
                        else
                        {
                            query = query + " WHERE ID in (SELECT IDZusatzfelder FROM PKZusatzfelder WHERE IDPK = " + idPk + ")";
                        }
                    }
                    zusatz = tortenixDB?.Query<Zusatzfelder>(query, new object[] { });

                    foreach (Zusatzfelder item in zusatz)
                    {
                        var zusatzfeld = new AdditionalFieldModel();
                        var vm = new AdditionalFieldViewModel();

                        item.Zusatzfelder_Bez = tortenixDB?.Query<Zusatzfelder_Bez>("SELECT Bezeichnung FROM Zusatzfelder_Bez WHERE IDZusatzfelder=? AND IDSk=?", new object[] { item.id, sessionService.IDContentLanguage });

                        // This is the PK-specific row for the field. It is null when the field has
                        // no entry for this PK.
                        zusatzfeld.PkZusatzfeld = tortenixDB?.Query<PKZusatzfelder>("SELECT * FROM PKZusatzfelder WHERE idPK=? AND IDZusatzfelder=? LIMIT 1", new object[] { idPk, item.id })?.FirstOrDefault();

                        //falls auf dem Container gearbeitet wird und ein älterer Server genutzt wird, wird hierüber der Inhalt aus der Risikobibliothek geholt, da dieser Inhalt nicht in den PkZusatzfelder liegt, sondern ausschließliche auf der Client in die Componente geladen wird.
                        //needed for classic risk and autoevolution risk
                        if (Constants.IsContainerApp && AppSettings.ServerVersion <= new Version("5.0.1.9") && zusatzfeld.PkZusatzfeld == null || string.IsNullOrEmpty(zusatzfeld.PkZusatzfeld?.Inhalt))
                        {
                            // IDRisiko 0 means the field has no classic risk link, so no value
                            // lookup is made.
                            if (item.IDRisiko != 0)
                            {
                                // Rows are ordered by Datum descending, so wert[0] is the newest
                                // value for this risk and this Fi.
                                List<Risikowerte> wert = tortenixDB?.Query<Risikowerte>("SELECT Wert FROM Risikowerte WHERE IDRisiko=? AND IDFI=? ORDER BY Datum DESC", new object[] { item.IDRisiko, idFi });

                                if (!CheckIfNullOrEmpty(wert))
                                {
                                    zusatzfeld.Risikowert = wert[0];
                                }
                            }
                            if (!Constants.IsContainerApp || AppSettings.ServerVersion >= new Version("5.0.1.5"))
                            {
                                if (item.IDRMKonfiguration != 0)
                                {
                                    // As above, the first row is the latest RMRisikowert for this
                                    // configuration and Fi.
                                    List<RMRisikowert> wert = tortenixDB?.Query<RMRisikowert>("SELECT Wert FROM RMRisikowert WHERE IDRMKonfiguration=? AND IDFI=? ORDER BY Datum DESC", new object[] { item.IDRMKonfiguration, idFi });

                                    if (!CheckIfNullOrEmpty(wert))
                                    {
                                        zusatzfeld.RMRisikowert = wert[0];
                                    }
                                }   
                            }
                        }

                        zusatzfeld.Zusatzfeld = item;
                        vm.Model = zusatzfeld;
                        vmList.Add(vm);

                        if (vm.Model.PkZusatzfeld != null)
                        {
                            vm.Model.PkZusatzfeld.Inhalt = vm.Content;
                        }
                    }
                }
                catch (Exception e)
                {
                    // No return here: vmList keeps the entries added before the exception and goes
                    // on to the sort below.
                    taskResult.SetError(ErrorCode.Undefined, e);
                    TaskResultHandling();
                }

                //sort displayed additionalFields by Bezeichnung
                return vmList.OrderBy(x => x.Model.Zusatzfeld.Zusatzfelder_Bez?.FirstOrDefault()?.Bezeichnung).ToList();
            }
        }

        /// <summary>
        /// Builds signature view models for the given PK. A field is kept only if it has both a
        /// description in the content language and a PKZusatzfelder row. On an error, the models
        /// built so far are returned.
        /// </summary>
        public List<SignatureViewModel> CreateSignatureListViewModel(int idFi, int idPk, bool pkeinschraenkungVerwenden = false)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<SignatureViewModel> vmList = new List<SignatureViewModel>();
                List<Zusatzfelder> zusatz = null;
                try
                {
                    string query = "SELECT id, IDRisiko, IDRMKonfiguration, Art FROM Zusatzfelder";

                    if (pkeinschraenkungVerwenden)
                    {
                        // With the restriction, only fields assigned to this PK as signature type
                        // are selected. Without it, every field is iterated, and the per-field
                        // checks below decide which ones are kept.
                        query = query + " WHERE ID in (SELECT IDZusatzfelder FROM PKZusatzfelder WHERE IDPK = " + idPk + " AND Art = " + (int)Field.Type.Unterschrift + ")";
                    }
                    zusatz = tortenixDB?.Query<Zusatzfelder>(query, new object[] { });

                    foreach (Zusatzfelder item in zusatz)
                    {
                        Zusatzfelder_Bez zusatzfeld_bez = tortenixDB?.Query<Zusatzfelder_Bez>("SELECT Bezeichnung FROM Zusatzfelder_Bez WHERE IDZusatzfelder=? AND IDSk=?", new object[] { item.id, sessionService.IDContentLanguage, (int)Field.Type.Unterschrift })?.FirstOrDefault();

                        //needed to save data inside PkZusatzfelder
                        PKZusatzfelder pkZusatzfeld = tortenixDB?.Query<PKZusatzfelder>("SELECT * FROM PKZusatzfelder WHERE idPK=? AND IDZusatzfelder=? LIMIT 1", new object[] { idPk, item.id })?.FirstOrDefault();

                        // Both rows are needed because the label comes from the description and
                        // the content and attachment come from the PK row. Fields missing either
                        // one are left out silently.
                        if (zusatzfeld_bez == null || pkZusatzfeld == null)
                        {
                            continue;
                        }
                        // The PK row is stored on the model as well as its Inhalt and Anhang, so
                        // edits can be written back to that same row.
                        var signatureModel = new SignatureModel()
                        {
                            Label = zusatzfeld_bez.Bezeichnung,
                            Content = pkZusatzfeld.Inhalt,
                            Blob = pkZusatzfeld.Anhang,
                            pkZusatzfeld = pkZusatzfeld,
                        };

                        var vm = new SignatureViewModel
                        {
                            Model = signatureModel
                        };

                        vmList.Add(vm);
                    }
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.Undefined, e);
                    TaskResultHandling();
                }

                return vmList;
            }
        }

        /// <summary>
        /// Returns a mixed list: SyProg entries for old container servers, otherwise SyAnm users
        /// and groups. This is why the element type is object. It returns null on any error.
        /// </summary>
        public List<object> GetAuditTrackers()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                var programList = new List<object>();
                try
                {
                    if (Constants.IsContainerApp && AppSettings.ServerVersion <= new Version("5.0.1.38"))
                    {
                        var si_sa = tortenixDB?.Query<SyProg>("SELECT * FROM SyProg WHERE ID>=2000 AND Bezeichnung IS NOT NULL", new object[] { });
                        foreach (var item in si_sa)
                        {
                            programList.Add(item);
                        }
                    }
                    else
                    {
                        // The query keeps active entries (status 0) other than 'System', with
                        // groups first and then names sorted case-insensitively.
                        List<SyAnm> mitarbeiter = tortenixDB?.Query<SyAnm>("SELECT * FROM Syanm WHERE status = 0 and Aname != 'System' ORDER BY Syanm.istGruppe DESC, Syanm.Aname COLLATE NOCASE ASC", new object[] { });

                        foreach (SyAnm syAnm in mitarbeiter)
                        {
                            if (syAnm.Aname != null || syAnm.Anrede != null)
                            {
                                // The upper-case check also drops other spellings, such as
                                // "system", that the SQL comparison may let through.
                                if (syAnm.Aname.ToUpper() != "SYSTEM")
                                {
                                    // Groups are marked by wrapping the name, so "Team" becomes
                                    // "[Team]". This changes the returned objects, not the
                                    // database.
                                    if (syAnm.istGruppe == true)
                                        syAnm.Aname = "[" + syAnm.Aname + "]";

                                    programList.Add(syAnm);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.Undefined, e);
                    TaskResultHandling();
                    return null;
                }

                return programList;
            }
        }

        /// <summary>
        /// Like GetAuditTrackers, but limited to rows with ProgrammName = 1 and a non-null Anrede.
        /// The enum decides whether groups and users without an email are included.
        /// </summary>
        public List<SyAnm> GetAuditTrackersWithEnum(UserReturnType userReturnType)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                var programList = new List<SyAnm>();
                try
                {
                    List<SyAnm> mitarbeiter = tortenixDB?.Query<SyAnm>("SELECT * FROM Syanm WHERE ProgrammName = 1 and status = 0 and Aname != 'System' ORDER BY Syanm.istGruppe DESC, Syanm.Aname COLLATE NOCASE ASC", new object[] { });

                    foreach (SyAnm syAnm in mitarbeiter)
                    {
                        if (syAnm.Anrede != null)
                        {
                            if (syAnm.Aname != null || syAnm.Anrede != null)
                            {
                                if (syAnm.Aname.ToUpper() != "SYSTEM")
                                {
                                    if (syAnm.istGruppe == true)
                                    {
                                        // Any value other than All drops groups entirely. With
                                        // All, groups stay and get bracketed names.
                                        if (userReturnType != UserReturnType.All)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            syAnm.Aname = "[" + syAnm.Aname + "]";
                                        }
                                    }

                                    // With All, every remaining user is added. Otherwise a user
                                    // needs an Email that is neither null nor empty, so a user
                                    // with Email "" is skipped.
                                    if (userReturnType == UserReturnType.All || (syAnm.Email != string.Empty && syAnm.Email != null))
                                    {
                                        programList.Add(syAnm);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.Undefined, e);
                    TaskResultHandling();
                    return null;
                }

                return programList;
            }
        }

        /// <summary>
        /// Returns every SK row. It returns null if the connection could not be opened or the query
        /// failed.
        /// </summary>
        public List<SK> GetAllSK()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<SK> sk = null;

                try
                {
                    // This explicit check means a connection that is still missing gives null
                    // without raising an error.
                    if (tortenixDB != null)
                    {
                        sk = tortenixDB?.Query<SK>("SELECT * FROM SK", new object[] { });
                    }
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.Undefined, e);
                    TaskResultHandling();
                    return null;
                }

                return sk;
            }
        }

        public SK GetSKById(int id)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                SK sk = null;
                try
                {
                    // Only ID and Sprache are filled. The result is null when no row has this id.
                    sk = tortenixDB?.Query<SK>("SELECT ID, Sprache FROM SK where ID=? LIMIT 1", new object[] { id })?.FirstOrDefault();
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.Undefined, e);
                    TaskResultHandling();
                    return null;
                }

                return sk;
            }
        }

        /// <summary>
        /// Returns the Cl rows of one Ck in ascending ID order, each with its Fr loaded. It returns
        /// null on error.
        /// </summary>
        public List<Cl> GetClByIdCk(int idCk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<Cl> cl = null;
                try
                {
                    cl = tortenixDB?.Query<Cl>("SELECT * FROM Cl WHERE IDCk=? order by ID asc", new object[] { idCk });

                    if (cl != null)
                    {
                        foreach (Cl item in cl)
                        {
                            // GetFrWithBezById runs while locker is still held. C# locks can be
                            // re-entered by the same thread, so a nested lock on locker there does
                            // not block.
                            item.Fr = GetFrWithBezById(item.IDFr);
                        }
                    }
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.Undefined, e);
                    TaskResultHandling();
                    return null;
                }

                return cl;
            }
        }

        /// <summary>
        /// Resolves the Fi of the PK and looks up the first article whose Nummer equals the scanned
        /// value within that Fi's Land.
        /// </summary>
        public Artikel GetArtikelByNumber(decimal eanNumber, int idPk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                Artikel artikel = null;
                try
                {
                    Pk pk = tortenixDB?.Query<Pk>("SELECT ID, IDFi FROM Pk WHERE ID=? LIMIT 1", new object[] { idPk })?.FirstOrDefault();

                    if (pk != null)
                    {
                        // Get looks the Fi up by primary key. The article search needs it only for
                        // its Land.
                        Fi fi = tortenixDB?.Get<Fi>(pk.IDFi);

                        if (fi != null)
                        {
                            artikel = tortenixDB?.Query<Artikel>("SELECT * FROM Artikel WHERE Nummer=? AND Land=? LIMIT 1", new object[] { eanNumber, fi.Land })?.FirstOrDefault();
                        }
                    }
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.Undefined, e);
                }

                // Called on both paths: after an error, artikel stays null and the error is
                // reported here before returning.
                TaskResultHandling();
                return artikel;
            }
        }
        /// <summary>
        /// Matches an article by the first six characters of its Yean, within the Land of the PK's
        /// Fi.
        /// </summary>
        public Artikel GetArtikelByYean(decimal eanNumber, int idPk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                Artikel artikel = null;
                try
                {
                    // The invariant culture keeps digit grouping and local separators out of the
                    // text. Values shorter than six characters skip the lookup, and the method
                    // returns null.
                    if (eanNumber.ToString(CultureInfo.InvariantCulture).Length >= 6)
                    {
                        Pk pk = tortenixDB?.Query<Pk>("SELECT ID, IDFi FROM Pk WHERE ID=? LIMIT 1", new object[] { idPk })?.FirstOrDefault();

                        if (pk != null)
                        {
                            Fi fi = tortenixDB?.Get<Fi>(pk.IDFi);

                            if (fi != null)
                            {
                                // For example, 4006381333931 gives "400638", which is compared
                                // with substr(Yean,1,6). A decimal carrying a fraction keeps its
                                // "." in this text.
                                var eanSection = eanNumber.ToString(CultureInfo.InvariantCulture).Substring(0, 6);
                                artikel = tortenixDB?.Query<Artikel>("SELECT * FROM Artikel WHERE substr(Yean,1,6)=? AND Land=? LIMIT 1", new object[] { eanSection, fi.Land })?.FirstOrDefault();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.Undefined, e);
                }

                TaskResultHandling();
                return artikel;
            }
        }
        /// <summary>
        /// Same Pk-to-Fi-to-Land path as GetArtikelByNumber, but the value is compared with
        /// InterneNummer.
        /// </summary>
        public Artikel GetArtikelByInterneNummer(decimal eanNumber, int idPk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                Artikel artikel = null;
                try
                {
                    Pk pk = tortenixDB?.Query<Pk>("SELECT ID, IDFi FROM Pk WHERE ID=? LIMIT 1", new object[] { idPk })?.FirstOrDefault();

                    if (pk != null)
                    {
                        Fi fi = tortenixDB?.Get<Fi>(pk.IDFi);

                        if (fi != null)
                        {
                            artikel = tortenixDB?.Query<Artikel>("SELECT * FROM Artikel WHERE InterneNummer=? AND Land=? LIMIT 1", new object[] { eanNumber, fi.Land })?.FirstOrDefault();
                        }
                    }
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.Undefined, e);
                }

                TaskResultHandling();
                return artikel;
            }
        }


        /// <summary>
        /// Loads the ID of every Bk and then attaches its descriptions in the session's content
        /// language. It returns null on error.
        /// </summary>
        public List<Bk> GetAllBk()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }
                List<Bk> bk = null;
                try
                {
                    bk = tortenixDB?.Query<Bk>("SELECT ID FROM Bk", new object[] { });

                    if (bk != null)
                    {
                        foreach (Bk item in bk)
                        {
                            // One query per Bk. Only Bezeichnung is filled on each description
                            // row.
                            item.BK_Bez = tortenixDB?.Query<BK_Bez>("SELECT Bezeichnung FROM BK_Bez WHERE IDBK=? AND IDSK=?", new object[] { item.ID, sessionService.IDContentLanguage });
                        }
                    }
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.Undefined, e);
                    TaskResultHandling();
                    return null;
                }

                return bk;
            }
        }
    }
}
