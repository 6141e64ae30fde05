/*
 * Reads and writes rows through two database connections held by DBManager: tortenixDB for St, Pk,
 * Pl and related tables, and localUsersDB for LocalUser, Log and DBProperties. Nearly every method
 * first reopens whichever connection is null. It then works through null-conditional calls, so a
 * connection that stays null gives a null result or no write instead of an exception. Most methods
 * hold the shared locker lock, which runs them one at a time against each other. Failures are
 * mostly recorded in the shared taskResult with ErrorCode.OTHER_ERROR and followed by
 * TaskResultHandling, after which readers return null. Several lookups attach description rows for
 * the current language by filtering on sessionService.IDContentLanguage.
 */
#nullable enable
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Converters;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace Tortenix.Shared.Services
{
    public sealed partial class DBManager : IDatabaseService
    {

        #region Public Methods

        /// <summary>
        /// Returns the St rows with nichtaendern = 0 in ascending Nummer order, each with its
        /// ST_Bez list for the session's content language, at the cost of one extra query per St
        /// row. Any exception, including one from a later description query, discards the whole
        /// list and returns null after recording the error.
        /// </summary>
        public List<St>? GetAllStNichtAenderbar()
        {
            lock (locker)
            {
                // Reopens the main connection on demand; if it is still null afterwards, the ?.
                // calls below leave the result null rather than throwing.
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<St>? states = null;

                try
                {
                    states = tortenixDB?.Query<St>("SELECT * FROM St where nichtaendern = 0 order by Nummer asc");

                    foreach (var state in states)
                    {
                        state.ST_Bez = tortenixDB?.Query<ST_Bez>("SELECT * FROM ST_Bez WHERE IDST=? AND IDSK=?", state.ID, sessionService.IDContentLanguage);
                    }

                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                    return null;
                }

                return states;
            }
        }

        /// <summary>
        /// Finds one St whose Status column equals state; with no ORDER BY, the database decides
        /// which row comes back when several match. The ST_Bez list is loaded only when a row was
        /// found, so null means either no match or a recorded error.
        /// </summary>
        public St? GetStByState(int state)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                St? stateInDB = null;

                try
                {
                    stateInDB = tortenixDB?.Query<St>("SELECT * FROM St WHERE Status=? LIMIT 1", state).FirstOrDefault();

                    if (stateInDB != null)
                    {
                        stateInDB.ST_Bez = tortenixDB?.Query<ST_Bez>("SELECT * FROM ST_Bez WHERE IDST=? AND IDSK=?", stateInDB.ID, sessionService.IDContentLanguage);
                    }

                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                    return null;
                }

                return stateInDB;
            }
        }

        /// <summary>
        /// Picks the St with both Erfasst and KomplettErfasst equal to 1 and the lowest Nummer,
        /// since ORDER BY defaults to ascending; matching rows numbered 30 and 10 give the row
        /// numbered 10.
        /// </summary>
        public St? getStateKomplettErfasst()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                St? stateInDB = null;

                try
                {
                    stateInDB = tortenixDB?.Query<St>("SELECT * FROM St WHERE Erfasst = 1 AND KomplettErfasst = 1 ORDER BY Nummer").FirstOrDefault();

                    if (stateInDB != null)
                    {
                        stateInDB.ST_Bez = tortenixDB?.Query<ST_Bez>("SELECT * FROM ST_Bez WHERE IDST=? AND IDSK=?", stateInDB.ID, sessionService.IDContentLanguage);
                    }

                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                    return null;
                }

                return stateInDB;
            }
        }

        /// <summary>
        /// Same as the method above but requires only Erfasst = 1, so it can return a row whose
        /// KomplettErfasst is 0 if that row has the lower Nummer.
        /// </summary>
        public St? getStateErfasst()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                St? stateInDB = null;

                try
                {
                    stateInDB = tortenixDB?.Query<St>("SELECT * FROM St WHERE Erfasst = 1 ORDER BY Nummer").FirstOrDefault();

                    if (stateInDB != null)
                    {
                        stateInDB.ST_Bez = tortenixDB?.Query<ST_Bez>("SELECT * FROM ST_Bez WHERE IDST=? AND IDSK=?", stateInDB.ID, sessionService.IDContentLanguage);
                    }

                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                    return null;
                }

                return stateInDB;
            }
        }

        /// <summary>
        /// Only ID and Bezeichnung are selected, so any other properties of the returned
        /// APProfilFollowUp objects keep their default values.
        /// </summary>
        public List<APProfilFollowUp>? GetAllAPProfilFollowUp()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<APProfilFollowUp>? followUps = null;

                try
                {
                    followUps = tortenixDB?.Query<APProfilFollowUp>("SELECT ID,Bezeichnung FROM APProfilFollowUp");
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                    return null;
                }

                return followUps;
            }
        }

        /// <summary>
        /// Looks up the Dateien row whose Bezeichnung equals the fixed file name in the query;
        /// returns null both when no such row exists and after a recorded error.
        /// </summary>
        public Dateien? getPrivacyNotice()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                Dateien? privacyNotice = null;

                try
                {
                    privacyNotice = tortenixDB?.Query<Dateien>("SELECT * FROM Dateien WHERE Bezeichnung = 'DatenschutzhinweiseApp.txt'").FirstOrDefault();
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                    return null;
                }

                return privacyNotice;
            }
        }

        /// <summary>
        /// Works on localUsersDB rather than tortenixDB and returns the Log rows whose Datum is on
        /// or after date (the comparison is inclusive), in whatever order the database yields them.
        /// </summary>
        public List<Log>? GetLogsByDate(DateTime date)
        {
            lock (locker)
            {
                if (localUsersDB == null)
                {
                    ReopenLocalUserDatabase();
                }

                List<Log>? logs = null;

                try
                {
                    logs = localUsersDB?.Query<Log>("SELECT * FROM Log WHERE Datum >= ?", date);
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                    return null;
                }

                return logs;
            }
        }

        /// <summary>
        /// Returns null for an unknown id as well as on error; only the error case also goes
        /// through taskResult.
        /// </summary>
        public Log? GetLogByID(int id)
        {
            lock (locker)
            {
                if (localUsersDB == null)
                {
                    ReopenLocalUserDatabase();
                }

                Log? logEntry = null;

                try
                {
                    logEntry = localUsersDB?.Query<Log>("SELECT * FROM Log WHERE ID = ?", id).FirstOrDefault();
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                    return null;
                }

                return logEntry;
            }
        }

        /// <summary>
        /// Reads the first DBProperties row. Unlike the other readers, a failure here is not
        /// recorded through taskResult.SetError; only TaskResultHandling runs before null is
        /// returned.
        /// </summary>
        public DBProperties? getDBPorperties()
        {
            lock (locker)
            {
                if (localUsersDB == null)
                {
                    ReopenLocalUserDatabase();
                }

                DBProperties? properties = null;

                try
                {
                    properties = localUsersDB?.Query<DBProperties>("SELECT * FROM DBProperties").FirstOrDefault();
                }
                catch (Exception)
                {
                    TaskResultHandling(false, withProgressBar: true);
                    return null;
                }

                return properties;
            }
        }

        /// <summary>
        /// Creates the DBProperties table on localUsersDB by resolving the type by its full name
        /// from the assembly that holds LocalUser, then inserts one row with localDBVersion 0. It
        /// takes no lock and does not reopen the connection, and TaskResultHandling runs whether or
        /// not an error was recorded.
        /// </summary>
        public void CreateDBPropertiesTable()
        {
            try
            {
                Assembly? assembly = Assembly.GetAssembly(typeof(LocalUser));
                localUsersDB.CreateTable(assembly.GetType("Tortenix.Core.Database.Tables.DBProperties"));
                DBProperties prop = new DBProperties { localDBVersion = Convert.ToDecimal(0) };
                localUsersDB?.Insert(prop);
            }
            catch (Exception ex)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
            }
            TaskResultHandling(false, withProgressBar: true);
        }

        /// <summary>
        /// Fetches the Sync row by id, or returns null when it is absent or on error.
        /// </summary>
        public Sync? GetSyncById(int idSync)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                Sync? sync = null;

                try
                {
                    sync = tortenixDB?.Query<Sync>("SELECT * FROM Sync WHERE id=? LIMIT 1", idSync).FirstOrDefault();
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                    return null;
                }

                return sync;
            }
        }

        /// <summary>
        /// Returns the PT_Bez for the given IDPT in the session's content language only; a PT with
        /// no description in that language yields null.
        /// </summary>
        public PT_Bez? GetPTBezById(int idPT)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                PT_Bez? pt_bez = null;

                try
                {
                    pt_bez = tortenixDB?.Query<PT_Bez>("SELECT * FROM PT_Bez WHERE IDPT=? AND IDSK=? LIMIT 1", idPT, sessionService.IDContentLanguage).FirstOrDefault();
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                    return null;
                }

                return pt_bez;
            }
        }

        /// <summary>
        /// Same lookup as GetPTBezById, for VL_Bez, keyed by IDVL and the session's content
        /// language.
        /// </summary>
        public VL_Bez? GetVlBezById(int idVL)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                VL_Bez? vl_bez = null;

                try
                {
                    vl_bez = tortenixDB?.Query<VL_Bez>("SELECT * FROM VL_Bez WHERE IDVL=? AND IDSK=? LIMIT 1", idVL, sessionService.IDContentLanguage).FirstOrDefault();
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                    return null;
                }

                return vl_bez;
            }
        }

        /// <summary>
        /// Loads Pt rows with only ID and Nummer, then fills each one's PT_Bez list (ID and
        /// Bezeichnung only) for the current content language, one query per Pt.
        /// </summary>
        public List<Pt>? GetAllPt()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                List<Pt>? ptList = null;

                try
                {
                    ptList = tortenixDB?.Query<Pt>("SELECT ID,Nummer FROM Pt");

                    if (ptList != null)
                    {
                        foreach (var pt in ptList)
                        {
                            pt.PT_Bez = tortenixDB?.Query<PT_Bez>("SELECT ID,Bezeichnung FROM PT_Bez WHERE IDPT=? AND IDSK=?", pt.ID, sessionService.IDContentLanguage);
                        }
                    }
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                    return null;
                }

                return ptList;
            }
        }

        /// <summary>
        /// Reads the LocalUser by ID from localUsersDB and, if tortenixDB is already open, copies
        /// onto it the ID of a SyAnm whose Aname matches the user's Name. The main database is not
        /// reopened here, so IDSyAnm stays as stored when tortenixDB is null.
        /// </summary>
        public LocalUser? GetLocalUserById(int id)
        {
            lock (locker)
            {
                if (localUsersDB == null)
                {
                    ReopenLocalUserDatabase();
                }

                LocalUser? localuser = null;

                try
                {
                    localuser = localUsersDB?.Query<LocalUser>("SELECT * FROM LocalUser WHERE ID=? LIMIT 1", id).FirstOrDefault();

                    if (tortenixDB != null && localuser != null)
                    {
                        // LIKE is used without added wildcards, so the match ignores ASCII case,
                        // and any % or _ inside the name act as pattern characters.
                        var syanm = tortenixDB?.Query<SyAnm>("SELECT ID FROM SyAnm WHERE Aname like ? LIMIT 1", localuser.Name).FirstOrDefault();
                        if (syanm != null)
                        {
                            localuser.IDSyAnm = syanm.ID;
                        }
                    }
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                    return null;
                }

                return localuser;
            }
        }

        /// <summary>
        /// With a null password the match is on the name alone; otherwise name and Password must
        /// both match. The name is compared case-insensitively by lowering both sides, so "Admin"
        /// and "ADMIN" both become "admin", while the password is compared exactly as passed.
        /// </summary>
        public LocalUser? GetLocalUserByName(string username, string? password)
        {
            lock (locker)
            {
                if (localUsersDB == null)
                {
                    ReopenLocalUserDatabase();
                }

                LocalUser? localUser = null;

                try
                {
                    localUser = (password == null) ?
                    localUsersDB?.Query<LocalUser>("SELECT * FROM LocalUser WHERE lower(Name) =? LIMIT 1", username.ToLower()).FirstOrDefault() :
                    localUsersDB?.Query<LocalUser>("SELECT * FROM LocalUser WHERE lower(Name) =? AND Password=? LIMIT 1", username.ToLower(), password).FirstOrDefault();
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                    return null;
                }

                return localUser;
            }
        }

        /// <summary>
        /// Returns every LocalUser row; an empty table gives an empty list and a failure gives
        /// null.
        /// </summary>
        public List<LocalUser>? GetAllLocalUser()
        {
            lock (locker)
            {

                if (localUsersDB == null)
                {
                    ReopenLocalUserDatabase();
                }
                List<LocalUser>? localUser = null;

                try
                {
                    localUser = localUsersDB?.Query<LocalUser>("Select * from LocalUser");
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                    return null;
                }

                return localUser;
            }
        }


        /// <summary>
        /// Returns the first ProgrammrechtPos matching both IDProgrammrecht and IdSyProg, or null.
        /// </summary>
        public ProgrammrechtPos? GetProgrammrechtPosByRight(int idProgrammRight, int idSyProg)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                ProgrammrechtPos? programmRightPos = null;

                try
                {
                    programmRightPos = tortenixDB?.Query<ProgrammrechtPos>("SELECT * FROM ProgrammrechtPos WHERE IDProgrammrecht=? AND IdSyProg=? LIMIT 1", idProgrammRight, idSyProg).FirstOrDefault();
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                    return null;
                }

                return programmRightPos;
            }

        }

        /// <summary>
        /// Deletes the given object through the connection's object-based Delete. There is no lock
        /// and no try/catch, so exceptions reach the caller and nothing goes into taskResult.
        /// </summary>
        public void DeleteEntry(object entry)
        {
            if (tortenixDB == null)
            {
                ReopenTortenixDatabase();
            }

            tortenixDB?.Delete(entry);
        }

        /// <summary>
        /// Removes a Pk and its dependent rows. For each Pl of the Pk it deletes the PLAnhang and
        /// PL_TB rows and then the Pl itself, then PKZusatzfelder, and finally the Pk. Dependent
        /// rows go first so no child row is left pointing to a removed parent. The statements are
        /// issued one by one through Query with no enclosing transaction, so a failure partway
        /// keeps the earlier deletions, records the error and returns false.
        /// </summary>
        public bool DeletePk(int idPk)
        {
            if (tortenixDB == null)
            {
                ReopenTortenixDatabase();
            }

            var retVal = true;

            try
            {
                // Only IDs are selected, as they are all the loop needs.
                var plList = tortenixDB?.Query<Pl>("SELECT ID FROM Pl WHERE IDPk=?", idPk);
                foreach (var pl in plList)
                {
                    tortenixDB?.Query<PLAnhang>("delete FROM PLAnhang WHERE IDPL=?", pl.ID);
                    tortenixDB?.Query<PL_TB>("delete FROM PL_TB WHERE IDPL=?", pl.ID);
                    tortenixDB?.Query<Pl>("delete FROM Pl WHERE ID=?", pl.ID);
                }
                tortenixDB?.Query<PKZusatzfelder>("delete FROM PKZusatzfelder WHERE IDPK=?", idPk);
                tortenixDB?.Query<Pk>("delete FROM Pk WHERE ID=?", idPk);
            }
            catch (Exception e)
            {
                retVal = false;
                taskResult.SetError(ErrorCode.OTHER_ERROR, e, "Pk konnte nicht aus DB gelöscht werden");
            }

            TaskResultHandling(false, withProgressBar: true);

            return retVal;
        }

        /// <summary>
        /// Deletes the Pk plus every other Pk with Status -20 that shares its CKBezeichnung, each
        /// with the same cascade as DeletePk. For example, for idPk 7 with CKBezeichnung "A", and
        /// rows 3 and 5 with Status -20 and CKBezeichnung "A", the list becomes 3, 5, 7 and all
        /// three are removed in that order.
        /// </summary>
        public bool DeletePkWithHistory(int idPk)
        {
            if (tortenixDB == null)
            {
                ReopenTortenixDatabase();
            }

            var retVal = true;

            try
            {
                // The self-join compares each candidate Pk1 with the target row Pk2, and Pk1.ID <>
                // ? keeps the target out so the next statement adds it exactly once. If idPk has
                // no row, both queries are empty and the method returns true without deleting
                // anything.
                var pkList = tortenixDB?.Query<Pk>("SELECT Pk1.ID FROM Pk as Pk1, Pk as Pk2 WHERE Pk1.Status=-20 and Pk1.CKBezeichnung = Pk2.CKBezeichnung and PK1.ID<> ? and Pk2.ID=?", idPk, idPk);
                pkList.AddRange(tortenixDB?.Query<Pk>("SELECT ID FROM Pk WHERE ID=?", idPk));

                foreach (var pk in pkList)
                {
                    var plList = tortenixDB?.Query<Pl>("SELECT ID FROM Pl WHERE IDPk=?", pk.ID);
                    foreach (var pl in plList)
                    {
                        tortenixDB?.Query<PLAnhang>("delete FROM PLAnhang WHERE IDPL=?", pl.ID);
                        tortenixDB?.Query<PL_TB>("delete FROM PL_TB WHERE IDPL=?", pl.ID);
                        tortenixDB?.Query<Pl>("delete FROM Pl WHERE ID=?", pl.ID);
                    }

                    tortenixDB?.Query<PKZusatzfelder>("delete FROM PKZusatzfelder WHERE IDPK=?", pk.ID);
                    tortenixDB?.Query<Pk>("delete FROM Pk WHERE ID=?", pk.ID);
                }
            }
            catch (Exception e)
            {
                retVal = false;
                taskResult.SetError(ErrorCode.OTHER_ERROR, e, "Pk konnte nicht aus DB gelöscht werden");
            }

            TaskResultHandling(false, withProgressBar: true);

            return retVal;
        }

        /// <summary>
        /// Deletes a single PLAnhang by its id; a nonexistent id is not an error.
        /// TaskResultHandling runs after success as well as after a recorded failure.
        /// </summary>
        public void DeletePlAnhnagById(int id)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                try
                {
                    tortenixDB?.Query<PLAnhang>("delete FROM PLAnhang WHERE id=?", id);
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e, "PlAnhang konnte nicht gelöscht werden");
                }

                TaskResultHandling(false, withProgressBar: true);
            }
        }

        /// <summary>
        /// Sets DatumExport on one Pk by ID, with no lock and no error handling, so exceptions
        /// propagate.
        /// </summary>
        public void UpdatePkExportDateTime(DateTime exportDate, int idPk)
        {
            if (tortenixDB == null)
            {
                ReopenTortenixDatabase();
            }

            tortenixDB?.Query<Pk>("UPDATE Pk SET DatumExport=? WHERE Pk.ID=?", exportDate, idPk);
        }

        /// <summary>
        /// Matches on IdServer, not ID, so every Pk row carrying that server id gets the new
        /// IDEvent.
        /// </summary>
        public void UpdatePkIdEvent(int idEvent, int idServer)
        {
            if (tortenixDB == null)
            {
                ReopenTortenixDatabase();
            }

            tortenixDB?.Query<Pk>("UPDATE Pk SET IDEvent=? WHERE Pk.IdServer=?", idEvent, idServer);
        }

        /// <summary>
        /// Same as UpdatePkIdEvent, applied to Pl rows.
        /// </summary>
        public void UpdatePlIdEvent(int idEvent, int idServer)
        {
            if (tortenixDB == null)
            {
                ReopenTortenixDatabase();
            }

            tortenixDB?.Query<Pl>("UPDATE Pl SET IDEvent=? WHERE Pl.IdServer=?", idEvent, idServer);
        }

        /// <summary>
        /// Writes the object back through the object-based Update on tortenixDB; TaskResultHandling
        /// runs after success as well as after a recorded error.
        /// </summary>
        public void UpdateEntry(object entry)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                try
                {
                    tortenixDB?.Update(entry);
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                }
                TaskResultHandling(false, withProgressBar: true);
            }
        }

        /// <summary>
        /// Counterpart of UpdateEntry for localUsersDB.
        /// </summary>
        public void UpdateEntryLocalDB(object entry)
        {
            lock (locker)
            {
                if (localUsersDB == null)
                {
                    ReopenLocalUserDatabase();
                }

                try
                {
                    localUsersDB?.Update(entry);
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                }
                TaskResultHandling(false, withProgressBar: true);
            }
        }

        /// <summary>
        /// Returns Update's result, or -1 when localUsersDB is still null or the update throws. A
        /// thrown error is neither recorded nor reported through TaskResultHandling.
        /// </summary>
        public int UpdateLocalUser(LocalUser user)
        {
            lock (locker)
            {
                if (localUsersDB == null)
                {
                    ReopenLocalUserDatabase();
                }

                int affectedRows;

                try
                {
                    affectedRows = localUsersDB?.Update(user) ?? -1;
                }
                catch (Exception)
                {
                    affectedRows = -1;
                }

                return affectedRows;
            }
        }

        /// <summary>
        /// Updates only Pruefdatum and Pruefuhrzeit of the Pk with pk.ID and ignores every other
        /// field of pk; TaskResultHandling runs only after a failure.
        /// </summary>
        public void UpdatePkPruefuhrzeit(Pk pk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                try
                {
                    tortenixDB?.Query<Pk>("update Pk set Pruefdatum=?,Pruefuhrzeit=? WHERE ID=?", pk.Pruefdatum, pk.Pruefuhrzeit, pk.ID);
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                }
            }
        }

        /// <summary>
        /// Writes only pk.Status, keyed by pk.ID.
        /// </summary>
        public void UpdatePkState(Pk pk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                try
                {
                    tortenixDB?.Query<Pk>("UPDATE Pk SET Status=? WHERE ID=?", pk.Status, pk.ID);
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                }
            }
        }

        /// <summary>
        /// Writes only pk.AufServerAktuell, keyed by pk.ID.
        /// </summary>
        public void UpdatePkAufServerAktuell(Pk pk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                try
                {
                    tortenixDB?.Query<Pk>("UPDATE Pk SET AufServerAktuell =? WHERE ID=?", pk.AufServerAktuell, pk.ID);
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                }
            }
        }

        /// <summary>
        /// Writes Status, AeDat, Pruefdatum, Pruefuhrzeit and AufServerAktuell in one statement and
        /// leaves AeNam untouched, which is what sets it apart from UpdatePkQuestions.
        /// </summary>
        public void UpdatePkStateAndAe(Pk pk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                try
                {
                    tortenixDB?.Query<Pk>("UPDATE Pk SET Status=?, AeDat=?, Pruefdatum=?, Pruefuhrzeit=?, AufServerAktuell=? WHERE ID=?", pk.Status, pk.AeDat, pk.Pruefdatum, pk.Pruefuhrzeit, pk.AufServerAktuell, pk.ID);
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                }
            }
        }

        /// <summary>
        /// Writes the same columns as UpdatePkStateAndAe plus AeNam.
        /// </summary>
        public void UpdatePkQuestions(Pk pk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                try
                {
                    tortenixDB?.Query<Pk>("update Pk set AeNam=?,AeDat=?,Status=?,Pruefdatum=?,Pruefuhrzeit=?, AufServerAktuell=? WHERE ID=?", pk.AeNam, pk.AeDat, pk.Status, pk.Pruefdatum, pk.Pruefuhrzeit, pk.AufServerAktuell, pk.ID);
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                }
            }
        }

        /// <summary>
        /// Overwrites every listed Log column from the object, keyed by log.ID; a log whose ID has
        /// no row changes nothing.
        /// </summary>
        public void UpdateLog(Log log)
        {
            lock (locker)
            {
                if (localUsersDB == null)
                {
                    ReopenLocalUserDatabase();
                }

                try
                {
                    localUsersDB?.Query<Log>("update Log set Anmeldename = ?, Computername = ?, Datum = ?, Details = ?, IdServer = ?, Meldung = ?, Programmversion = ?, Quelle = ? WHERE ID=?", log.Anmeldename, log.Computername, log.Datum, log.Details, log.IdServer, log.Meldung, log.Programmversion, log.Quelle, log.ID);
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                }
            }
        }

        /// <summary>
        /// Inserts the PL_TB only if no row with the same IDPL and IDTB exists, so repeated calls
        /// with the same pair add it once. There is no try/catch, so errors propagate to the
        /// caller.
        /// </summary>
        public void InsertPlTB(PL_TB textModule)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                PL_TB? pl_tb = tortenixDB?.Query<PL_TB>("SELECT id FROM PL_TB WHERE IDPL=? AND IDTB=? LIMIT 1", textModule.IDPL, textModule.IDTB).FirstOrDefault();

                if (pl_tb == null)
                {
                    tortenixDB?.Insert(textModule);
                }
            }
        }

        /// <summary>
        /// Returns true when the main database is not open, after making sure localUsersDB is open,
        /// and false when tortenixDB is open. It never tries to reopen tortenixDB, so the answer
        /// reflects the current connection state.
        /// </summary>
        public bool IsLocalUserDB()
        {
            if (tortenixDB == null)
            {
                if (localUsersDB == null)
                {
                    ReopenLocalUserDatabase();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inserts any object as the given type and returns what GetLastIdInTortenixTable gives for
        /// the table named after dataType.Name, so the type name must equal the table name. Insert
        /// errors are not caught.
        /// </summary>
        public int InsertEntry(object data, Type dataType)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                tortenixDB?.Insert(data, dataType);

                return GetLastIdInTortenixTable(dataType.Name);
            }
        }

        /// <summary>
        /// Returns the value from GetLastIdInLocalDbTable for the Log table, or 0 if the insert
        /// fails; failures are not recorded in taskResult.
        /// </summary>
        public int InsertLog(Log log)
        {
            lock (locker)
            {
                if (localUsersDB == null)
                {
                    ReopenLocalUserDatabase();
                }

                try
                {
                    localUsersDB?.Insert(log);
                    return GetLastIdInLocalDbTable(typeof(Log).Name);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Inserts all elements in one InsertAll call; a failure is recorded and reported.
        /// </summary>
        public void InsertUIElemets(List<UIElement> uiElements)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                try
                {
                    tortenixDB?.InsertAll(uiElements);
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                }
            }
        }

        /// <summary>
        /// Reads the current last Pk id before inserting and stamps the new checklist with a
        /// negative IdServer derived from it. If GetLastIdInTortenixTable("Pk") returns 41,
        /// IdServer becomes -42 and the method returns 42. The return value comes from that earlier
        /// read and is not re-read after the insert; -1 signals failure.
        /// </summary>
        public int InsertPk(Pk checklist)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                var retVal = -1;

                try
                {
                    int id = GetLastIdInTortenixTable("Pk");
                    // Negating id + 1 gives a value below zero for any id of 0 or more.
                    checklist.IdServer = ((id + 1) * -1);
                    tortenixDB?.Insert(checklist);
                    retVal = id + 1;
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                    return -1;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Inserts first and then reads the last Pl id, so the returned value is taken after the
        /// new row exists; -1 means failure.
        /// </summary>
        public int InsertPl(Pl checklistQuestion)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                {
                    ReopenTortenixDatabase();
                }

                int retVal = -1;

                try
                {
                    tortenixDB?.Insert(checklistQuestion);
                    retVal = GetLastIdInTortenixTable("Pl");
                }
                catch (Exception e)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                    TaskResultHandling(false, withProgressBar: true);
                    return -1;
                }
                return retVal;
            }
        }

        /// <summary>
        /// A user whose name (ignoring case) and password already match changes nothing. A user
        /// with that name but another password gets the new password. Otherwise the trimmed user is
        /// inserted and its id from GetLastIdInLocalDbTable is returned. Only the insert path
        /// returns an id; the other two paths and a null user return -1.
        /// </summary>
        public int InsertLocalUserIfNotExist(LocalUser user)
        {
            lock (locker)
            {
                if (localUsersDB == null)
                {
                    ReopenLocalUserDatabase();
                }

                if (user == null)
                {
                    return -1;
                }

                var retVal = -1;

                try
                {
                    // GetLocalUserByName and UpdateLocalUser take locker again; a C# lock is
                    // reentrant on the same thread, so these nested calls do not block.
                    LocalUser? localUser = GetLocalUserByName(user.Name, user.Password);

                    if (localUser == null)
                    {
                        localUser = GetLocalUserByName(user.Name, null);

                        if (localUser != null)
                        {
                            localUser.Password = user.Password;
                            UpdateLocalUser(localUser);
                        }
                        else
                        {
                            // Trimming applies only to the inserted row; the lookups above used
                            // the name as given.
                            user.Name = user.Name.Trim();
                            user.Password = user.Password.Trim();
                            user.ServerUrl = user.ServerUrl.Trim();

                            localUsersDB?.Insert(user, user.GetType());
                            retVal = GetLastIdInLocalDbTable("LocalUser");

                            Trace.Info("Neuer lokaler Nutzer angelegt: " + user.Name + " id: " + retVal);
                        }
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                    retVal = -1;
                }

                // TaskResultHandling runs on every path past the null check, including success.
                TaskResultHandling(false, withProgressBar: true);
                return retVal;
            }
        }

        #endregion
    }
}
