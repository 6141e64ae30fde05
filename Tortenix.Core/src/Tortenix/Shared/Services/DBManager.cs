/*
 * Reads the app's lookup and configuration data from SQLite and builds model and view-model lists
 * from it, through two connections: the main tortenixDB and a local users database. Each query
 * method takes the shared locker, reopens tortenixDB when it is null, runs one or more queries and
 * fills description lists for the session's content language. Failures are not thrown to callers.
 * The exception goes into the shared taskResult, TaskResultHandling passes it to the resolved
 * IExceptionHandler and resets it, and the method then returns null, a partial list or a null
 * item. Several methods pick their SQL or filters from AppSettings.ServerVersion and
 * Constants.IsContainerApp.
 */
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using Tortenix.Core.Utils.Settings;
using Tortenix.Core.ViewModels;
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Tortenix.Shared.Services
{
    public sealed partial class DBManager : IDatabaseService
    {
        /// <summary>
        /// Main database connection. It can be null, so every query method checks it under the lock
        /// and calls ReopenTortenixDatabase before its first query.
        /// </summary>
        private SQLiteConnection tortenixDB;

        /// <summary>
        /// Local users database connection, opened by the constructor through InitLocalUsersDB when
        /// it is still null.
        /// </summary>
        private SQLiteConnection localUsersDB;

        /// <summary>
        /// Supplies IDContentLanguage, which every description query uses as its IDSk filter, so
        /// descriptions come back in the session's content language.
        /// </summary>
        private readonly ISessionService sessionService;

        private string tortenixDBConnectionString, localUserDBConnectionString;

        /// <summary>
        /// Reports the current taskResult through the IExceptionHandler resolved from the MvvmCross
        /// IoC container, with the display and confirm options given here, and then starts a new
        /// result. Catch blocks call it after SetError. Sleep, the constructor and the three
        /// Artikel lookups also call it on success, so the handler then gets a result with no error
        /// set.
        /// </summary>
        private void TaskResultHandling(bool printException = false, bool showMessgeBox = true,
                                     bool confirm = false, Action okClicked = null, Action cancelClicked = null, bool rethrowException = false, bool withProgressBar = false)
        {
            IExceptionHandler eh = MvvmCross.Mvx.IoCProvider.Resolve<IExceptionHandler>();
            eh.TaskResultHandling(taskResult, printException, showMessgeBox, confirm, okClicked, cancelClicked, rethrowException);
            // A new TaskResult is needed here; otherwise an error recorded once would be passed to
            // the handler again by every later call.
            taskResult = new TaskResult<bool>();
        }

        /// <summary>
        /// task.delay not working in iOS
        /// </summary>
        public void Sleep(TimeSpan time)
        {
            try
            {
                // Blocks the calling thread for the whole interval. Thread.Sleep throws
                // ArgumentOutOfRangeException for negative spans other than -1 ms, and such an
                // exception is recorded rather than rethrown.
                System.Threading.Thread.Sleep(time);
            }
            catch (Exception ex)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
            }
            // Runs on both paths, so the caller sees an error through the handler and never
            // through an exception.
            TaskResultHandling();
        }

        /// <summary>
        /// One result object is shared by all methods of this instance. Between SetError and
        /// TaskResultHandling it holds the pending error, and the reset then replaces it.
        /// </summary>
        private TaskResult<bool> taskResult = new TaskResult<bool>();

        /// <summary>
        /// Resolves the session service and opens the local users database. An exception from
        /// either step is recorded and handed to the handler, so construction itself does not throw
        /// from these calls.
        /// </summary>
        public DBManager()
        {
            try
            {
                sessionService = MvvmCross.Mvx.IoCProvider.Resolve<ISessionService>();

                // Only the local users database is opened here. Every query method checks
                // tortenixDB itself and reopens it when it is null.
                if (localUsersDB == null)
                    InitLocalUsersDB();
            }
            catch (Exception ex)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
            }
            TaskResultHandling();
        }

        /// <summary>
        /// Returns field rows, limited by the PK id and/or CK id in idDic when the matching flag is
        /// set. A flag whose key is missing has no effect: with both flags true but only "IDCK" in
        /// idDic, the first two branches fail and the third filters by IDCK alone. With no usable
        /// flag and key, every row is returned.
        /// </summary>
        public List<Zusatzfelder> GetZusatzfelder(bool pkeinschraenkungVerwenden = false, bool ckeinschraenkungVerwenden = false, Dictionary<string, int> idDic = null)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                List<Zusatzfelder> zusatzfelderList = null;
                try
                {
                    // The ids are written into the SQL text itself, so no parameters are bound and
                    // this array stays empty.
                    object[] paramsObjects = { };
                    var sql = "SELECT * FROM Zusatzfelder";
                    if (pkeinschraenkungVerwenden && ckeinschraenkungVerwenden && idDic != null && idDic.ContainsKey("IDPK") && idDic.ContainsKey("IDCK"))
                    {
                        // For example, IDPK = 5 and IDCK = 9 produce "... WHERE IDPK = 5) and ID in
                        // (SELECT IDZusatzfelder FROM CKZusatzfelder WHERE IDCK = 9)".
                        sql = $"{sql} WHERE ID in (SELECT IDZusatzfelder FROM PKZusatzfelder WHERE IDPK = " + idDic["IDPK"] + ") and ID in (SELECT IDZusatzfelder FROM CKZusatzfelder WHERE IDCK = " + idDic["IDCK"] + ")";
                    }
                    else if (pkeinschraenkungVerwenden && idDic != null && idDic.ContainsKey("IDPK"))
                    {
                        sql = $"{sql} WHERE ID in (SELECT IDZusatzfelder FROM PKZusatzfelder WHERE IDPK = " + idDic["IDPK"] + ")";
                    }
                    else if (ckeinschraenkungVerwenden && idDic != null && idDic.ContainsKey("IDCK"))
                    {
                        sql = $"{sql} WHERE ID in (SELECT IDZusatzfelder FROM CKZusatzfelder WHERE IDCK = " + idDic["IDCK"] + ")";
                    }

                    // Runs the filter chosen above; each branch keeps the same base SELECT, so the
                    // column set never changes.
                    zusatzfelderList = tortenixDB?.Query<Zusatzfelder>(sql, paramsObjects);

                    // Attaches to each field its descriptions in the session language. A field
                    // with no description in that language gets an empty list.
                    foreach (var zf in zusatzfelderList)
                    {
                        zf.Zusatzfelder_Bez = tortenixDB?.Query<Zusatzfelder_Bez>($"SELECT Bezeichnung FROM Zusatzfelder_Bez WHERE IDZusatzfelder={zf.id.ToString()} AND IDSk={sessionService.IDContentLanguage.ToString()}", paramsObjects);
                    }
                }
                catch (Exception ex)
                {
                    // On any error the whole result is dropped and null is returned, not the rows
                    // read so far.
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling();
                    return null;
                }
                return zusatzfelderList;
            }
        }



        /// <summary>
        /// Builds one view model per field for the given PK and Fi. The PK's own row for the field
        /// is attached, and when that row is missing or empty, the newest risk values for the Fi
        /// are attached in its place. The result is sorted by description.
        /// </summary>
        public List<AdditionalFieldViewModel> CreateAdditionalFieldViewModel(int idFi, int idPk, bool pkeinschraenkungVerwenden = false)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();
                List<AdditionalFieldViewModel> fieldList = new List<AdditionalFieldViewModel>();
                try
                {
                    var sql = "SELECT id, IDRisiko, IDRMKonfiguration FROM Zusatzfelder";

                    if (pkeinschraenkungVerwenden)
                    {
                        if (AppSettings.ServerVersion >= new Version("5.2.0.0"))
                        {
                            sql = $"{sql} WHERE ID in (SELECT IDZusatzfelder FROM PKZusatzfelder WHERE IDPK = " + idPk + " AND Art = " + (int)EnumViewTyp.normale_Zusatzfelder + $" OR IDPK = " + idPk + " And Art = " + (int)EnumViewTyp.normale_Zusatzfelder_als_Liste + ")";
                        }
                        else
                        {
                            sql = $"{sql} WHERE ID in (SELECT IDZusatzfelder FROM PKZusatzfelder WHERE IDPK = " + idPk + ")";
                        }
                    }

                    // Only id, IDRisiko and IDRMKonfiguration are selected, so the other
                    // Zusatzfelder properties stay at their defaults in the returned models.
                    foreach (Zusatzfelder zf in tortenixDB?.Query<Zusatzfelder>(sql))
                    {
                        AdditionalFieldModel model = new AdditionalFieldModel();
                        AdditionalFieldViewModel viewModel = new AdditionalFieldViewModel();
                        zf.Zusatzfelder_Bez = tortenixDB?.Query<Zusatzfelder_Bez>("SELECT Bezeichnung FROM Zusatzfelder_Bez WHERE IDZusatzfelder=? AND IDSk=?", zf.id, sessionService.IDContentLanguage);

                        // The PK-specific row for this field, or null when the PK has none.
                        model.PkZusatzfeld = FirstOrDefault(tortenixDB?.Query<PKZusatzfelder>("SELECT * FROM PKZusatzfelder WHERE idPK=? AND IDZusatzfelder=? LIMIT 1", idPk, zf.id));
                        // Risk values are looked up whenever the PK row is missing or its Inhalt
                        // is null or empty. For a missing row, ?. yields null and
                        // string.IsNullOrEmpty is true.
                        if (((Constants.IsContainerApp && AppSettings.ServerVersion <= new Version("5.0.1.9") && model.PkZusatzfeld == null) || (string.IsNullOrEmpty(model.PkZusatzfeld?.Inhalt))))
                        {
                            if (zf.IDRisiko != 0)
                            {
                                // Sorted by Datum descending, so listRv[0] is the newest value for
                                // this risk and Fi. An IDRisiko of 0 means no risk is linked, and
                                // no query runs.
                                List<Risikowerte> listRv = tortenixDB?.Query<Risikowerte>("SELECT Wert FROM Risikowerte WHERE IDRisiko=? AND IDFI=? ORDER BY Datum DESC", zf.IDRisiko, idFi);
                                if (!CheckIfNullOrEmpty(listRv))
                                {
                                    model.Risikowert = listRv[0];
                                }
                            }

                            if (!Constants.IsContainerApp || AppSettings.ServerVersion >= new Version("5.0.1.5"))
                            {
                                if (zf.IDRMKonfiguration != 0)
                                {
                                    List<RMRisikowert> listRm = tortenixDB?.Query<RMRisikowert>("SELECT Wert FROM RMRisikowert WHERE IDRMKonfiguration=? AND IDFI=? ORDER BY Datum DESC", zf.IDRMKonfiguration, idFi);
                                    if (!CheckIfNullOrEmpty(listRm))
                                    {
                                        model.RMRisikowert = listRm[0];
                                    }
                                }
                            }
                        }

                        model.Zusatzfeld = zf;
                        viewModel.Model = model;
                        fieldList.Add(viewModel);

                        // Writes the view model's Content back into the PK row's Inhalt after the
                        // model is attached, so both hold the same value.
                        if (viewModel.Model.PkZusatzfeld != null)
                            viewModel.Model.PkZusatzfeld.Inhalt = viewModel.Content;
                    }
                }
                catch (Exception ex)
                {
                    // On an error the fields built so far are still returned, sorted like a full
                    // result, and no exception reaches the caller.
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling();
                }
                // Sorted by the first description. A field with no description has a null key, and
                // the default string comparer puts null keys first.
                return fieldList.OrderBy((field) => field.Model.Zusatzfeld.Zusatzfelder_Bez?.FirstOrDefault()?.Bezeichnung).ToList();
            }
        }

        /// <summary>
        /// Builds signature view models from the fields, each with its label, the PK row's Inhalt
        /// as content and its Anhang as blob. Fields that have no row for this PK are left out.
        /// </summary>
        public List<SignatureViewModel> CreateSignatureListViewModel(int idFi, int idPk, bool pkeinschraenkungVerwenden = false)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();
                List<SignatureViewModel> fieldList = new List<SignatureViewModel>();
                try
                {
                    var sql = "SELECT id, IDRisiko, IDRMKonfiguration, Art FROM Zusatzfelder";

                    // With the flag set, only fields linked to this PK as signatures (Art
                    // Unterschriften) are read. Without it, every field is read and the PK row
                    // check below does the filtering.
                    if (pkeinschraenkungVerwenden)
                        sql = $"{sql} WHERE ID in (SELECT IDZusatzfelder FROM PKZusatzfelder WHERE IDPK = " + idPk + " AND Art = " + (int)EnumViewTyp.Unterschriften + ")";

                    foreach (Zusatzfelder zf in tortenixDB?.Query<Zusatzfelder>(sql))
                    {
                        // Takes the first description in the session language, or null, which
                        // leaves the label null.
                        Zusatzfelder_Bez zfb = tortenixDB?.Query<Zusatzfelder_Bez>("SELECT Bezeichnung FROM Zusatzfelder_Bez WHERE IDZusatzfelder=? AND IDSk=?", zf.id, sessionService.IDContentLanguage, EnumViewTyp.Unterschriften).FirstOrDefault();
                        var pkZf = tortenixDB?.Query<PKZusatzfelder>("SELECT * FROM PKZusatzfelder WHERE idPK=? AND IDZusatzfelder=? LIMIT 1", idPk, zf.id).FirstOrDefault();

                        // A field with no PK row is skipped, so the list can be shorter than the
                        // number of fields queried.
                        if (pkZf == null)
                            continue;

                        SignatureModel model = new SignatureModel() { Label = zfb?.Bezeichnung, Content = pkZf.Inhalt, Blob = pkZf.Anhang, pkZusatzfeld = pkZf };

                        SignatureViewModel viewModel = new SignatureViewModel() { Model = model };
                        fieldList.Add(viewModel);
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling();
                }
                return fieldList;
            }
        }

        public List<object> GetAuditTrackers()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                List<object> transferList = new List<object>();
                try
                {
                    if (Constants.IsContainerApp && AppSettings.ServerVersion <= new Version("5.0.1.38"))
                    {
                        // Only SyProg rows with ID from 2000 up that have a Bezeichnung are taken.
                        foreach (SyProg syprog in tortenixDB?.Query<SyProg>("SELECT * FROM SyProg WHERE ID>=2000 AND Bezeichnung IS NOT NULL"))
                        {
                            transferList.Add(syprog);
                        }
                    }
                    else
                    {
                        // Groups come first (istGruppe descending), then the rest by name,
                        // ignoring case.
                        foreach (SyAnm syAnm in tortenixDB?.Query<SyAnm>("SELECT * FROM Syanm WHERE status = 0 and Aname != 'System' ORDER BY Syanm.istGruppe DESC, Syanm.Aname COLLATE NOCASE ASC"))
                        {
                            if (syAnm.Aname == null && syAnm.Anrede == null) continue;
                            // The SQL "!=" compares case-sensitively, so a row named "system" or
                            // "SYSTEM" passes it and is dropped here.
                            if (syAnm.Aname.ToUpper() == "SYSTEM") continue;
                            if (syAnm.istGruppe == true)
                            {
                                // Changes the returned object itself: a group "Admins" comes back
                                // with Aname "[Admins]".
                                syAnm.Aname = "[" + syAnm.Aname + "]";
                            }
                            transferList.Add(syAnm);
                        }
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling();
                    return null;
                }
                return transferList;
            }
        }

        /// <summary>
        /// Like GetAuditTrackers, but limited to ProgrammName = 1. Groups are returned only for
        /// UserReturnType.Audittrack, and other return types need a non-empty email.
        /// </summary>
        public List<SyAnm> GetAuditTrackersWithEnum(UserReturnType userReturnType)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                List<SyAnm> transferList = new List<SyAnm>();
                try
                {
                    // Same ordering as GetAuditTrackers, limited further to ProgrammName = 1.
                    foreach (SyAnm syAnm in tortenixDB?.Query<SyAnm>("SELECT * FROM Syanm WHERE ProgrammName = 1 and status = 0 and Aname != 'System' ORDER BY Syanm.istGruppe DESC, Syanm.Aname COLLATE NOCASE ASC"))
                    {
                        // Any user or group whose Anrede is null is dropped here, whatever its
                        // name.
                        if (syAnm.Anrede == null) continue;
                        if (syAnm.Aname == null && syAnm.Anrede == null) continue;
                        if (syAnm.Aname.ToUpper() == "SYSTEM") continue;

                        if (syAnm.istGruppe == true)
                        {
                            if (userReturnType != UserReturnType.Audittrack) continue;
                            // The brackets are added only after the return-type check, so only the
                            // Audittrack list shows group names as "[Name]".
                            syAnm.Aname = "[" + syAnm.Aname + "]";
                        }

                        // For any type other than Audittrack, a user is returned only if the email is
                        // neither null nor empty.
                        if (userReturnType == UserReturnType.Audittrack || (syAnm.Email != string.Empty && syAnm.Email != null)) transferList.Add(syAnm);
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling();
                    return null;
                }
                return transferList;
            }
        }

        public List<SK> GetAllSK()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();
                List<SK> skList = null;
                try
                {
                    // If the reopen did not produce a connection, no query runs and null is
                    // returned.
                    if (tortenixDB != null)
                    {
                        skList = tortenixDB?.Query<SK>("SELECT * FROM SK");
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling();
                    return null;
                }
                return skList;
            }
        }


        public SK GetSKById(int id)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();
                SK sk = null;
                try
                {
                    // Only ID and Sprache are selected, so every other SK property comes back at
                    // its default.
                    sk = FirstOrDefault(tortenixDB?.Query<SK>("SELECT ID, Sprache FROM SK where ID=? LIMIT 1", id));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling();
                    return null;
                }
                return sk;
            }
        }

        /// <summary>
        /// Returns the Cl rows of one CK in ascending ID order, each with its Fr loaded by
        /// GetFrWithBezById, one extra lookup per row. That call runs while the lock is held; lock
        /// uses Monitor, which lets the same thread enter again.
        /// </summary>
        public List<Cl> GetClByIdCk(int idCk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();
                List<Cl> clList = null;
                try
                {
                    clList = tortenixDB?.Query<Cl>("SELECT * FROM Cl WHERE IDCk=? order by ID asc", idCk);

                    if (clList != null)
                    {
                        foreach (Cl cl in clList)
                        {
                            cl.Fr = GetFrWithBezById(cl.IDFr);
                        }
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling();
                    return null;
                }
                return clList;
            }
        }



        /// <summary>
        /// Finds an article for the country of the PK's Fi. Pk gives IDFi, Fi gives Land, and
        /// Artikel is matched on Nummer and Land. Without a Pk row, the result is null.
        /// </summary>
        public Artikel GetArtikelByNumber(decimal eanNumber, int idPk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();
                Artikel article = null;
                try
                {
                    var pk = FirstOrDefault(tortenixDB?.Query<Pk>("SELECT ID, IDFi FROM Pk WHERE ID=? LIMIT 1", idPk));

                    if (pk != null)
                    {
                        // sqlite-net's Get throws when no row has the key, so a missing Fi ends in
                        // the catch with a null article.
                        var fi = tortenixDB?.Get<Fi>(pk.IDFi);
                        if (fi != null)
                        {
                            var country = fi.Land;
                            article = FirstOrDefault(tortenixDB?.Query<Artikel>("SELECT * FROM Artikel WHERE Nummer=? AND Land=? LIMIT 1", eanNumber, country));
                        }
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                }
                // Runs after success as well as failure, so the handler always gets this call's
                // result.
                TaskResultHandling();
                return article;
            }
        }

        public Artikel GetArtikelByYean(decimal eanNumber, int idPk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();
                Artikel article = null;
                try
                {
                    // The invariant-culture string keeps a decimal point out of the culture's
                    // format. Numbers shorter than six characters return null before any query,
                    // and TaskResultHandling is skipped on that path.
                    if (eanNumber.ToString(CultureInfo.InvariantCulture).Length < 6)
                    {
                        return null;
                    }
                    var pk = FirstOrDefault(tortenixDB?.Query<Pk>("SELECT ID, IDFi FROM Pk WHERE ID=? LIMIT 1", idPk));

                    if (pk != null)
                    {
                        var fi = tortenixDB?.Get<Fi>(pk.IDFi);
                        if (fi != null)
                        {
                            var country = fi.Land;
                            // Takes the first six characters, so 4012345678901 gives "401234". The
                            // SQL compares this with the first six characters of Yean, and any
                            // article in the Fi's country with that prefix can match.
                            var ybase = eanNumber.ToString(CultureInfo.InvariantCulture).Substring(0, 6);
                            article = FirstOrDefault(tortenixDB?.Query<Artikel>("SELECT * FROM Artikel WHERE substr(Yean,1,6)=? AND Land=? LIMIT 1", ybase, country));
                        }
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                }
                TaskResultHandling();
                return article;
            }
        }

        public Artikel GetArtikelByInterneNummer(decimal eanNumber, int idPk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                Artikel article = null;
                try
                {
                    var pk = FirstOrDefault(tortenixDB?.Query<Pk>("SELECT ID, IDFi FROM Pk WHERE ID=? LIMIT 1", idPk));
                    if (pk != null)
                    {
                        var fi = tortenixDB?.Get<Fi>(pk.IDFi);
                        if (fi != null)
                        {
                            var country = fi.Land;
                            // Same path as GetArtikelByNumber, but the number is matched against
                            // InterneNummer.
                            article = FirstOrDefault(tortenixDB?.Query<Artikel>("SELECT * FROM Artikel WHERE InterneNummer=? AND Land=? LIMIT 1", eanNumber, country));
                        }
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                }
                TaskResultHandling();
                return article;
            }
        }

        private readonly List<string> ckForeignKeys = new List<string> { "rv", "pt", "lt", "ab", "bk", "vl", "md" };
        private readonly List<string> clForeignKeys = new List<string> { "ck", "fr" };
        private readonly List<string> pkForeignKeys = new List<string> { "rv", "pt", "lt", "ab", "fi", "bk", "vl", "md", "risikoergebniskopf" };

        public List<Bk> GetAllBk()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();
                List<Bk> listBk = null;
                try
                {
                    // Only ID is selected. Descriptions are then read per row, one query per Bk.
                    listBk = tortenixDB?.Query<Bk>("SELECT ID FROM Bk");
                    if (listBk != null)
                    {
                        foreach (Bk bk in listBk)
                        {
                            bk.BK_Bez = tortenixDB?.Query<BK_Bez>("SELECT Bezeichnung FROM BK_Bez WHERE IDBK=? AND IDSK=?", bk.ID, sessionService.IDContentLanguage);
                        }
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling();
                    return null;
                }
                return listBk;
            }
        }

        public BK_Bez getBkBezByID(int idbk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();
                BK_Bez bkBez = null;
                try
                {
                    // Returns the full description row for the session language, or null when
                    // there is none.
                    bkBez = FirstOrDefault(tortenixDB?.Query<BK_Bez>("SELECT * FROM BK_Bez WHERE IDBK=? AND IDSK=? LIMIT 1", idbk, sessionService.IDContentLanguage));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling();
                    return null;
                }
                return bkBez;
            }
        }

        public List<Vl> GetAllVl()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();
                List<Vl> listVl = null;
                try
                {
                    // Only ID is selected. The loop then loads each Vl's descriptions in the
                    // session language.
                    listVl = tortenixDB?.Query<Vl>("SELECT ID FROM Vl");
                    if (listVl != null)
                    {
                        foreach (Vl vl in listVl)
                        {
                            vl.VL_Bez = tortenixDB?.Query<VL_Bez>("SELECT Bezeichnung FROM VL_Bez WHERE IDVL=? AND IDSK=?", vl.ID, sessionService.IDContentLanguage);
                        }
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling();
                    return null;
                }
                return listVl;
            }
        }

        public VL_Bez getVlBezByID(int idvl)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();
                VL_Bez vlBez = null;
                try
                {
                    vlBez = FirstOrDefault(tortenixDB?.Query<VL_Bez>("SELECT * FROM VL_Bez WHERE IDVL=? AND IDSK=? LIMIT 1", idvl, sessionService.IDContentLanguage));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling();
                    return null;
                }
                return vlBez;
            }
        }

        public List<MD> GetAllMD()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();
                List<MD> listMD = null;
                try
                {
                    // Only the four listed columns are read, here and in the two MD lookups below.
                    listMD = tortenixDB?.Query<MD>(@"SELECT id,Bezeichnung,Nummer,Status FROM MD");
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling();
                    return null;
                }
                return listMD;
            }
        }

        public MD GetMDById(int id)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();
                MD mdTemp = null;
                try
                {
                    mdTemp = FirstOrDefault(tortenixDB?.Query<MD>(@"SELECT id,Bezeichnung,Nummer,Status FROM MD WHERE id=? LIMIT 1", id));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling();
                    return null;
                }
                return mdTemp;
            }
        }

        public MD GetMDByNumber(int number)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();
                MD mdTemp = null;
                try
                {
                    mdTemp = FirstOrDefault(tortenixDB?.Query<MD>(@"SELECT id,Bezeichnung,Nummer,Status FROM MD WHERE Nummer=? LIMIT 1", number));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling();
                    return null;
                }
                return mdTemp;
            }
        }

        public List<Fi> GetAllFi()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();
                List<Fi> fis = null;
                try
                {
                    // When the option's WertInt is 1, branches are sorted by NummerAlpha; when the
                    // option is missing or has any other value, they are sorted by numeric Nummer.
                    // Both queries return only rows with Statuspassiv = 0.
                    var numericOption = GetOptionenWebPos("FilialnummerAlphanumerisch", 3);
                    if (numericOption?.WertInt == 1)
                        fis = tortenixDB?.Query<Fi>("SELECT ID,Nummer,NummerAlpha,Bezeichnung,Ort,Kommentar,AeDat,Land,Strasse,PLZ,Latitude,Longitude FROM Fi WHERE Statuspassiv = 0 order by NummerAlpha asc");
                    else
                    {
                        fis = tortenixDB?.Query<Fi>("SELECT ID,Nummer,NummerAlpha,Bezeichnung,Ort,Kommentar,AeDat,Land,Strasse,PLZ,Latitude,Longitude FROM Fi WHERE Statuspassiv = 0 order by Nummer asc");
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling();
                    return null;
                }
                return fis;
            }
        }

        public Fi GetFiByPK(int idServer)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();
                Fi fi = null;
                try
                {
                    // The Pk is found by idserver, not by its local id, and only idfi is selected;
                    // that IDFi then selects the Fi.
                    Pk pk = FirstOrDefault(tortenixDB?.Query<Pk>("SELECT idfi FROM pk WHERE idserver=?", idServer));
                    fi = FirstOrDefault(tortenixDB?.Query<Fi>("SELECT * FROM Fi WHERE id=?", pk.IDFi));

                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling();
                    return null;
                }
                return fi;
            }
        }

        public Fi GetFiById(int id)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();
                Fi fi;
                try
                {
                    fi = FirstOrDefault(tortenixDB?.Query<Fi>("SELECT * FROM Fi WHERE id=?", id));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    TaskResultHandling();
                    return null;
                }
                return fi;
            }
        }
    }
}
