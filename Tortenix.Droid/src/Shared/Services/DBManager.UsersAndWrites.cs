/*
 * Reads and writes rows in two SQLite connections held by DBManager: localUsersDB for LocalUser
 * and Log rows, and tortenixDB for Pk, Pl and their dependent tables. Most methods take the shared
 * locker, reopen a connection whose field is null, then run SQL or an Insert/Update/Delete. On an
 * exception they record it on taskResult and call TaskResultHandling with closeConnection true.
 * Deletes remove dependent rows before their parents. InsertOrUpdateEntries merges server tables
 * into the local database by translating server ids (IdServer) into local IDs before it writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Tortenix.Core;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Database;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.DBExtensions;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Enums;
using SQLite;
using Exception = System.Exception;
using Log = Tortenix.Core.Database.Tables.Log;

namespace Tortenix.Shared.Services
{
    public sealed partial class DBManager : IDatabaseService
    {
        public LocalUser GetLocalUserByName(string username, string password)
        {
            lock (locker)
            {
                if (localUsersDB == null)
                    ReopenLocalUserDatabase();

                LocalUser user = null;
                try
                {
                    // A non-null password requires an exact password match; a null password
                    // matches by name alone, which InsertLocalUserIfNotExist uses to find a user
                    // whose stored password differs. Both sides of the name test are lowered, so
                    // "Admin" finds a row stored as "ADMIN". A null username throws here, which is
                    // caught below and returns null.
                    var users = password != null ? localUsersDB?.Query<LocalUser>("SELECT * FROM LocalUser WHERE lower(Name) =? AND Password=? LIMIT 1", username.ToLower(), password) : localUsersDB?.Query<LocalUser>("SELECT * FROM LocalUser WHERE lower(Name) =? LIMIT 1", username.ToLower());
                    user = this.FirstOrDefault(users);
                }
                catch (Exception ex)
                {
                    // On failure the error is kept on taskResult and the connection is closed.
                    // Because null is returned, a failed lookup looks like "no such user" unless
                    // the caller checks taskResult.
                    taskResult.SetError(ErrorCode.DatabaseUnhandledException, ex);
                    TaskResultHandling(false, closeConnection: true, checkDBConnections: false, null, null,
                        reconnectDatabase: false);
                    return null;
                }

                return user;
            }
        }


        public List<LocalUser> GetAllLocalUser()
        {
            lock (locker)
            {
                if (localUsersDB == null)
                    ReopenLocalUserDatabase();

                List<LocalUser> localUsers = null;
                try
                {
                    // Returns every LocalUser row unfiltered; on an exception the catch below
                    // returns null rather than an empty list.
                    localUsers =  localUsersDB?.Query<LocalUser>("Select * from LocalUser");
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseUnhandledException, ex);
                    TaskResultHandling(false, closeConnection: true, checkDBConnections: false, null, null,
                        reconnectDatabase: false);
                    return null;
                }

                return localUsers;
            }
        }


        public ProgrammrechtPos GetProgrammrechtPosByRight(int idProgrammRight, int idSyProg)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                ProgrammrechtPos programmrechtPos = null;
                try
                {
                    // Matches on both the right id and the program id and takes the first row, so
                    // the result is null when no combination exists.
                    programmrechtPos = tortenixDB?.Query<ProgrammrechtPos>("SELECT * FROM ProgrammrechtPos WHERE IDProgrammrecht=? AND IdSyProg=? LIMIT 1", idProgrammRight, idSyProg).FirstOrDefault();
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseUnhandledException, ex);
                    TaskResultHandling(false, closeConnection: true, checkDBConnections: false, null, null,
                        reconnectDatabase: false);
                    return null;
                }

                return programmrechtPos;
            }
        }


        /// <summary>
        /// Removes the row matching the object's primary key. There is no try block, so an
        /// exception from Delete reaches the caller and taskResult is not set.
        /// </summary>
        public void DeleteEntry(object entry)
        {
            if (tortenixDB == null)
                ReopenTortenixDatabase();

            tortenixDB?.Delete(entry);
        }


        public bool DeletePk(int idPk)
        {
            if (tortenixDB == null)
                ReopenTortenixDatabase();

            var result = true;
            try
            {
                // Only the ID column is read, because the Pl rows are needed solely to find their
                // dependent PLAnhang and PL_TB rows.
                var pls = tortenixDB?.Query<Core.Database.Tables.Pl>("SELECT ID FROM Pl WHERE IDPk=?", idPk);
                foreach (var pl in pls)
                {
                        // Children go first: PLAnhang and PL_TB point at a Pl through IDPL, and Pl
                        // points at the Pk through IDPk, so this order never leaves rows pointing
                        // at an already removed parent. DELETE runs through Query, which just
                        // returns an empty list here.
                        tortenixDB?.Query<Core.Database.Tables.PLAnhang>("delete FROM PLAnhang WHERE IDPL=?", pl.ID);
                        tortenixDB?.Query<Core.Database.Tables.PL_TB>("delete FROM PL_TB WHERE IDPL=?", pl.ID);
                        tortenixDB?.Query<Core.Database.Tables.Pl>("delete FROM Pl WHERE ID=?", pl.ID);
                }

                // The Pk's extra-field rows are removed before the Pk row itself, for the same
                // parent-last reason.
                tortenixDB?.Query<Core.Database.Tables.PKZusatzfelder>("delete FROM PKZusatzfelder WHERE IDPK=?", idPk);
                tortenixDB?.Query<Core.Database.Tables.Pk>("delete FROM Pk WHERE ID=?", idPk);
            }
            catch (Exception ex)
            {
                // Statements run one by one without a surrounding transaction, so an exception
                // part way leaves the rows already deleted removed while the method returns false.
                result = false;
                taskResult.SetError(ErrorCode.DatabaseUnhandledException, ex, "Pk konnte nicht aus DB gelöscht werden");
            }

            // Runs on success and on failure alike, so the connection is closed after every call.
            TaskResultHandling(false, closeConnection: true, checkDBConnections: false, null, null,
                reconnectDatabase: false);

            return result;
        }

        public bool DeletePkWithHistory(int idPk)
        {
            if (tortenixDB == null)
                ReopenTortenixDatabase();

            var result = true;
            try
            {
                //Questionnaire - same CKBezeichnung and state -20 (Outdated) + current Questionnaire
                var pkList =  tortenixDB?.Query<Core.Database.Tables.Pk>("SELECT Pk1.ID FROM Pk as Pk1, Pk as Pk2 WHERE Pk1.Status=-20 and Pk1.CKBezeichnung = Pk2.CKBezeichnung and PK1.ID<> ? and Pk2.ID=?", idPk, idPk);
                // The self-join finds other Pk rows with the same CKBezeichnung and Status -20.
                // For example, deleting ID 7 with CKBezeichnung "A" first gathers outdated rows 3
                // and 5 named "A", then this appends 7 itself. The loop removes all three with
                // their Pl children. If ID 7 does not exist, both queries come back empty, nothing
                // is deleted and the result stays true.
                pkList.AddRange(tortenixDB?.Query<Core.Database.Tables.Pk>("SELECT ID FROM Pk WHERE ID=?", idPk));

                foreach (var checklist in pkList)
                {
                    // Each checklist is cleared the same way as in DeletePk: attachments and
                    // text-module links, then Pl rows, then the Pk.
                    var pls = tortenixDB?.Query<Core.Database.Tables.Pl>("SELECT ID FROM Pl WHERE IDPk=?", checklist.ID);
                    foreach (var pl in pls)
                    {
                        tortenixDB?.Query<Core.Database.Tables.PLAnhang>("delete FROM PLAnhang WHERE IDPL=?", pl.ID);
                        tortenixDB?.Query<Core.Database.Tables.PL_TB>("delete FROM PL_TB WHERE IDPL=?", pl.ID);
                        tortenixDB?.Query<Core.Database.Tables.Pl>("delete FROM Pl WHERE ID=?", pl.ID);
                    }
                    tortenixDB?.Query<Core.Database.Tables.Pk>("delete FROM Pk WHERE ID=?", checklist.ID);
                }
            }
            catch (Exception ex)
            {
                result = false;
                taskResult.SetError(ErrorCode.DatabaseUnhandledException, ex, "Pk konnte nicht aus DB gelöscht werden");
            }

            TaskResultHandling(false, closeConnection: true, checkDBConnections: false, null, null,
                reconnectDatabase: false);

            return result;
        }


        public void DeletePlAnhnagById(int id)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                try
                {
                    // Deletes one attachment by its own id, not by its Pl, so other attachments of
                    // the same Pl stay.
                    tortenixDB?.Query<Core.Database.Tables.PLAnhang>("delete FROM PLAnhang WHERE id=?", id);
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseUnhandledException, ex, "PlAnhang konnte nicht gelöscht werden");
                }

                // Called whether or not the delete failed, so the connection is closed after each
                // call.
                TaskResultHandling(false, closeConnection: true, checkDBConnections: false, null, null,
                    reconnectDatabase: false);
            }
        }


        public void UpdatePkExportDateTime(DateTime exportDate, int idPk)
        {
            if (tortenixDB == null)
                ReopenTortenixDatabase();

            // Keyed by the local ID and with no try block, so SQL errors reach the caller.
            tortenixDB?.Query<Core.Database.Tables.Pk>("UPDATE Pk SET DatumExport=? WHERE Pk.ID=?", exportDate, idPk);
        }


        public void UpdatePkIdEvent(int idEvent, int idServer)
        {
            if (tortenixDB == null)
                ReopenTortenixDatabase();

            // Keyed by IdServer, not the local ID, so the caller passes the id the server knows
            // the checklist by.
            tortenixDB?.Query<Core.Database.Tables.Pk>("UPDATE Pk SET IDEvent=? WHERE Pk.IdServer=?", idEvent, idServer);
        }


        public void UpdatePlIdEvent(int idEvent, int idServer)
        {
            if (tortenixDB == null)
                ReopenTortenixDatabase();

            // Same as UpdatePkIdEvent, but for Pl rows matched through their IdServer.
            tortenixDB?.Query<Core.Database.Tables.Pl>("UPDATE Pl SET IDEvent=? WHERE Pl.IdServer=?", idEvent, idServer);
        }


        public void UpdateEntry(object entry)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                try
                {
                    // Update finds the row by the primary key of the object's mapped type and
                    // writes all of its mapped columns.
                    tortenixDB?.Update(entry);
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseUnhandledException, ex);
                }

                // Runs after success as well as after failure, so each call ends with the
                // connection closed.
                TaskResultHandling(false, closeConnection: true, checkDBConnections: false, null, null,
                    reconnectDatabase: false);
            }
        }


        public void UpdateEntryLocalDB(object entry)
        {
            lock (locker)
            {
                if (localUsersDB == null)
                    ReopenLocalUserDatabase();

                try
                {
                    // The entry must belong to a table of the local user database, because it is
                    // written to localUsersDB, not the main one.
                    localUsersDB?.Update(entry);
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseUnhandledException, ex);
                }

                TaskResultHandling(false, closeConnection: true, checkDBConnections: false, null, null,
                    reconnectDatabase: false);
            }
        }


        public int UpdateLocalUser(LocalUser user)
        {
            int num;
            lock (locker)
            {
                if (localUsersDB == null)
                    ReopenLocalUserDatabase();

                try
                {
                    // Returns the count of rows Update reports as changed, or -1 when the
                    // connection is still null. Failures give -1 as well, without touching
                    // taskResult.
                    num = localUsersDB?.Update(user) ?? -1;
                }
                catch (Exception)
                {
                    num = -1;
                }
            }

            return num;
        }


        public void UpdatePkPruefuhrzeit(Core.Database.Tables.Pk pk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();
                try
                {
                    // Only the check date and time columns are written; other changes made to the
                    // Pk object in memory are not saved by this call.
                    tortenixDB?.Query<Core.Database.Tables.Pk>("update Pk set Pruefdatum=?,Pruefuhrzeit=? WHERE ID=?",
                        pk.Pruefdatum,
                        pk.Pruefuhrzeit,
                        pk.ID);
                }
                catch (Exception ex)
                {
                    // In this and the following single-purpose updates, TaskResultHandling runs
                    // only in the catch, so a successful update leaves the connection open.
                    taskResult.SetError(ErrorCode.DatabaseUnhandledException, ex);
                    TaskResultHandling(false, closeConnection: true, checkDBConnections: false, null, null,
                        reconnectDatabase: false);
                }
            }
        }


        public void UpdatePkState(Core.Database.Tables.Pk pk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                try
                {
                    // Writes only Status; every other column of the stored row keeps its value.
                    tortenixDB?.Query<Core.Database.Tables.Pk>("UPDATE Pk SET Status=? WHERE ID=?", pk.Status, pk.ID);
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseUnhandledException, ex);
                    TaskResultHandling(false, closeConnection: true, checkDBConnections: false, null, null,
                        reconnectDatabase: false);
                }
            }
        }


        public void UpdatePkAufServerAktuell(Core.Database.Tables.Pk pk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                try
                {
                    // Persists only the AufServerAktuell flag, the same flag InsertOrUpdateEntries
                    // sets to 1 for rows received from the server.
                    tortenixDB?.Query<Core.Database.Tables.Pk>("UPDATE Pk SET AufServerAktuell =? WHERE ID=?",
                        pk.AufServerAktuell, pk.ID);
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseUnhandledException, ex);
                    TaskResultHandling(false, closeConnection: true, checkDBConnections: false, null, null,
                        reconnectDatabase: false);
                }
            }
        }


        public void UpdatePkStateAndAe(Core.Database.Tables.Pk pk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                try
                {
                    // Writes the state, change date, check date and time and server flag in one
                    // statement, so the five columns change together.
                    tortenixDB?.Query<Core.Database.Tables.Pk>("UPDATE Pk SET Status=?, AeDat=?, Pruefdatum=?, Pruefuhrzeit=?, AufServerAktuell=? WHERE ID=?",
                        pk.Status,
                        pk.AeDat,
                        pk.Pruefdatum,
                        pk.Pruefuhrzeit,
                        pk.AufServerAktuell,
                        pk.ID);

                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseUnhandledException, ex);
                    TaskResultHandling(false, closeConnection: true, checkDBConnections: false, null, null,
                        reconnectDatabase: false);
                }
            }
        }


        public void UpdatePkQuestions(Core.Database.Tables.Pk pk)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                try
                {
                    // Same column set as UpdatePkStateAndAe plus AeNam, the change author, keyed
                    // by the Pk's local ID.
                    tortenixDB?.Query<Core.Database.Tables.Pk>("update Pk set AeNam=?,AeDat=?,Status=?,Pruefdatum=?,Pruefuhrzeit=?, AufServerAktuell=? WHERE ID=?",
                        pk.AeNam,
                        pk.AeDat,
                        pk.Status,
                        pk.Pruefdatum,
                        pk.Pruefuhrzeit,
                        pk.AufServerAktuell,
                        pk.ID);
                    
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseUnhandledException, ex);
                    TaskResultHandling(false, closeConnection: true, checkDBConnections: false, null, null,
                        reconnectDatabase: false);
                }
            }
        }


        public void UpdateLog(Log log)
        {
            lock (locker)
            {
                if (localUsersDB == null)
                    ReopenLocalUserDatabase();

                try
                {
                    // Overwrites every Log column except ID, which selects the row; any value left
                    // unset on the object is written as it stands.
                    localUsersDB?.Query<Log>(
                        "update Log set Anmeldename = ?, Computername = ?, Datum = ?, Details = ?, IdServer = ?, Meldung = ?, Programmversion = ?, Quelle = ? WHERE ID=?",
                        log.Anmeldename,
                        log.Computername,
                        log.Datum,
                        log.Details,
                        log.IdServer,
                        log.Meldung,
                        log.Programmversion,
                        log.Quelle,
                        log.ID);
                }
                catch (Exception ex)
                { 
                    taskResult.SetError(ErrorCode.DatabaseUnhandledException, ex);
                    TaskResultHandling(false, closeConnection: true, checkDBConnections: false, null, null,
                        reconnectDatabase: false);
                }
            }
        }


        public void InsertPlTB(PL_TB textModule)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                // Checks for an existing PL_TB row that links the same Pl and Tb. The insert
                // happens only when none exists, so calling this twice with IDPL 4 and IDTB 9
                // stores one link. There is no try block, so errors reach the caller.
                var oldTextModules = tortenixDB?.Query<PL_TB>(
                    "SELECT id FROM PL_TB WHERE IDPL=? AND IDTB=? LIMIT 1", textModule.IDPL, textModule.IDTB).FirstOrDefault();
                if (oldTextModules == null)
                    tortenixDB?.Insert(textModule);
            }
        }


        public bool IsLocalUserDB()
        {
            // Reports true when the main connection is null, opening the local user database if
            // needed; the main database is not reopened here. The result is false whenever
            // tortenixDB is set.
            if (tortenixDB == null)
            {
                if (localUsersDB == null)
                    ReopenLocalUserDatabase();
                return true;
            }
            return false;
        }


        public int InsertEntry(object data, Type dataType)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                // The explicit type picks the table mapping from dataType rather than from the
                // object's runtime type.
                tortenixDB?.Insert(data, dataType);

                // The returned id is read back from the table named like dataType, so a type
                // mapped to a differently named table would query the wrong table.
                return GetLastIdInTortenixTable(dataType.Name);
            }
        }


        public int InsertLog(Log log)
        {
            lock (locker)
            {
                if (localUsersDB == null)
                    ReopenLocalUserDatabase();

                try
                {
                    localUsersDB?.Insert(log);

                    // The new id comes from the table named after the Log type. On any exception 0
                    // is returned, and nothing is recorded on taskResult.
                    return GetLastIdInLocalDbTable(typeof(Log).Name);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }


        public void InsertUIElemets(List<Core.Database.Tables.UIElement> uiElements)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                try
                {
                    // The whole list goes through one InsertAll call; an exception is recorded and
                    // closes the connection.
                    tortenixDB?.InsertAll(uiElements);
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseUnhandledException, ex);
                    TaskResultHandling(false, closeConnection: true, checkDBConnections: false, null, null,
                        reconnectDatabase: false);
                }
            }
        }


        public int InsertPk(Core.Database.Tables.Pk checklist)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                var result = -1;

                try
                {
                    // The id is read before the insert, and the new row's IdServer is set to the
                    // negated next id. For example, 41 makes IdServer -42 and the method returns
                    // 42. That returned value is computed, not read back, so it equals the new
                    // row's ID only when the insert actually receives 41 + 1.
                    var id = GetLastIdInTortenixTable(nameof(Core.Database.Tables.Pk));
                    checklist.IdServer = (id + 1) * -1;
                    tortenixDB?.Insert(checklist);

                    result = id + 1;
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseUnhandledException, ex);
                    TaskResultHandling(false, closeConnection: true, checkDBConnections: false, null, null,
                        reconnectDatabase: false);
                    return -1;
                }

                return result;
            }
        }


        public int InsertPl(Core.Database.Tables.Pl checklistQuestion)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                int result = -1;

                try
                {
                    // Unlike InsertPk, the id is read after the insert, so it comes from the table
                    // as it is once the new row exists.
                    tortenixDB?.Insert(checklistQuestion);
                    result = GetLastIdInTortenixTable(nameof(Core.Database.Tables.Pl));
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseUnhandledException, ex);
                    TaskResultHandling(false, closeConnection: true, checkDBConnections: false, null, null,
                        reconnectDatabase: false);
                    return -1;
                }

                return result;
            }
        }


        public int InsertLocalUserIfNotExist(LocalUser user)
        {
            lock (locker)
            {
                if (localUsersDB == null)
                    ReopenLocalUserDatabase();

                // Checked after the reopen, so a null user still opens the local database but
                // returns -1 without touching taskResult.
                if (user == null)
                    return -1;

                var result = -1;

                try
                {
                    // The nested calls take locker again; C# lock lets the same thread re-enter
                    // it, so this does not block. An exact name and password match leaves the
                    // result at -1.
                    var oldUser = GetLocalUserByName(user.Name, user.Password);

                    if (oldUser == null)
                    {
                        // A name-only match means the stored password differs. That password is
                        // replaced and the result stays -1, so -1 means "already present" as well
                        // as "failed".
                        oldUser = GetLocalUserByName(user.Name, null);
                        if (oldUser != null)
                        {
                            oldUser.Password = user.Password;
                            UpdateLocalUser(oldUser);
                        }
                        else
                        {
                            // Only a new user is trimmed before insert. A null Password or
                            // ServerUrl throws here and ends in the catch with -1.
                            user.Name = user.Name.Trim();
                            user.Password = user.Password.Trim();
                            user.ServerUrl = user.ServerUrl.Trim();
                            localUsersDB?.Insert(user, user.GetType());
                            // For a new user, returns the id read from the LocalUser table after
                            // the insert.
                            result = GetLastIdInLocalDbTable(nameof(LocalUser));

                            Trace.Info("Neuer lokaler Nutzer angelegt: " + user.Name + " id: " + result, "InsertLocalUserIfNotExist");
                        }
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(ErrorCode.DatabaseUnhandledException, ex);
                    result = -1;
                }

                // Runs on every path past the null check, so the connection is closed after each
                // call.
                TaskResultHandling(false, closeConnection: true, checkDBConnections: false, null, null,
                    reconnectDatabase: false);
                return result;
            }
        }


        public void InsertOrUpdateEntries(Core.Database.Table table, Action<string> infoCallback = null)
        {
            // This method takes no lock, and each switch branch casts Entries to the list type for
            // its table, so a mismatched list throws InvalidCastException, which the catch
            // records.
            if (tortenixDB == null)
                ReopenTortenixDatabase();

            if (table == null)
                return;

            if (CheckIfNullOrEmpty(table.Entries))
                return;

            try
            {
                switch (table.Desciption.Name)
                {
                    case "Pk":
                    {
                        var checklistsToInsert = new List<Core.Database.Tables.Pk>();
                        var checklistsToInsertOrReplace = new List<Core.Database.Tables.Pk>();

                        // Incoming checklists carry the server's IdServer. Each one is looked up
                        // locally to decide between a fresh insert and a replace of the existing
                        // row.
                        foreach (var checklist in (List<Core.Database.Tables.Pk>)table.Entries)
                        {
                            var dbChecklist = tortenixDB?.Query<Core.Database.Tables.Pk>("SELECT ID,AeDat FROM Pk WHERE IdServer=? LIMIT 1", checklist.IdServer).FirstOrDefault();

                            // Every row received here is marked as matching the server, whether it
                            // is new or replaces a local one.
                            checklist.AufServerAktuell = 1;
                            if (dbChecklist != null)
                            {
                                // Copying the local ID makes the later InsertOrReplaceAll
                                // overwrite that row instead of adding a duplicate. For example,
                                // server checklist 900 stored as local ID 12 gets ID 12 and
                                // replaces row 12.
                                checklist.ID = dbChecklist.ID;
                                checklistsToInsertOrReplace.Add(checklist);
                            }
                            else
                            {
                                checklistsToInsert.Add(checklist);
                            }
                        }

                        // The second argument of sqlite-net's InsertAll runs the batch in a
                        // transaction. The insert batch runs before the replace batch, and both
                        // must succeed for the branch to finish without error.
                        tortenixDB.InsertAll(checklistsToInsert, true);
                        tortenixDB.InsertOrReplaceAll(checklistsToInsertOrReplace);
                    }
                        break;
                    case "Pl":
                    {
                        var pLsToInsert = new List<Core.Database.Tables.Pl>();
                        var pLsToInsertOrReplace = new List<Core.Database.Tables.Pl>();

                        foreach (var pL in (List<Core.Database.Tables.Pl>)table.Entries)
                        {
                            // Incoming Pl rows hold their Pk's server id in IDPk, which is turned
                            // into the local Pk ID here. The Pk table must therefore be merged
                            // before Pl; otherwise no Pk is found and IDPk keeps the server value.
                            // For example, server Pk 900 stored as local ID 12 makes IDPk 900
                            // become 12.
                            var dbPk = tortenixDB?.Query<Core.Database.Tables.Pk>("SELECT ID FROM Pk WHERE IdServer=? LIMIT 1", pL.IDPk).FirstOrDefault();
                            if (dbPk != null)
                                pL.IDPk = dbPk.ID;

                            // The Pl itself is matched by its IdServer, as Pk rows are above, so a
                            // known question reuses its local ID.
                            var dbPl = tortenixDB?.Query<Core.Database.Tables.Pl>("SELECT ID FROM Pl WHERE IdServer=? LIMIT 1", pL.IdServer).FirstOrDefault();
                            if (dbPl != null)
                            {
                                pL.ID = dbPl.ID;
                                pLsToInsertOrReplace.Add(pL);
                            }
                            else
                            {
                                pLsToInsert.Add(pL);
                            }
                        }

                        tortenixDB.InsertAll(pLsToInsert, true);
                        tortenixDB.InsertOrReplaceAll(pLsToInsertOrReplace);
                    }
                        break;
                    case "CKZusatzfelder":
                    {
                        var cKZusatzfelderToInsert = new List<Core.Database.Tables.CKZusatzfelder>();
                        var cKZusatzfelderToInsertOrReplace = new List<Core.Database.Tables.CKZusatzfelder>();

                        foreach (var cKZusatzfelder in (List<Core.Database.Tables.CKZusatzfelder>)table.Entries)
                        {
                            // Extra-field rows are matched by the pair IDCK and IDZusatzfelder
                            // rather than by a server id. The local id is reused so that the
                            // replace overwrites the existing pair.
                            var dbCk = tortenixDB?.Query<Core.Database.Tables.CKZusatzfelder>("SELECT id FROM CKZusatzfelder WHERE IDCK = ? and IDZusatzfelder = ? LIMIT 1", cKZusatzfelder.IDCK, cKZusatzfelder.IDZusatzfelder).FirstOrDefault();

                            if (dbCk != null)
                            {
                                cKZusatzfelder.id = dbCk.id;
                                cKZusatzfelderToInsertOrReplace.Add(cKZusatzfelder);
                            }
                            else
                            {
                                cKZusatzfelderToInsert.Add(cKZusatzfelder);
                            }
                        }

                        tortenixDB.InsertAll(cKZusatzfelderToInsert, true);
                        tortenixDB.InsertOrReplaceAll(cKZusatzfelderToInsertOrReplace);
                    }
                        break;
                    case "PKZusatzfelder":
                        foreach (var pKZusatzfelder in (List<Core.Database.Tables.PKZusatzfelder>)table.Entries)
                        {
                            // Only the parent reference is translated from the Pk's server id to
                            // its local ID. Pk must be merged first for that lookup to succeed.
                            var dbPk = tortenixDB?.Query<Core.Database.Tables.Pk>("SELECT ID FROM Pk WHERE IdServer=? LIMIT 1", pKZusatzfelder.IDPK).FirstOrDefault();
                            if (dbPk != null)
                                pKZusatzfelder.IDPK = dbPk.ID;
                        }

                        // All rows go through one InsertOrReplaceAll without an insert/replace
                        // split, so existing rows are matched only by the primary key the incoming
                        // objects carry.
                        tortenixDB.InsertOrReplaceAll(table.Entries);
                        break;
                    case "PL_TB":
                    case "PLAnhang":
                        foreach (var entry in (IEnumerable)table.Entries)
                        {
                            // PL_TB and PLAnhang share an IDPL property, so reflection handles
                            // both in one loop. The cast to int needs that property to be an int.
                            // A type without IDPL is written without translation.
                            var prop = table.Desciption.Type.GetProperty("IDPL");
                            if (prop != null)
                            {
                                // IDPL arrives as the Pl's server id and is swapped for the local
                                // Pl ID when found. The Pl table must therefore be merged earlier,
                                // or the server value stays.
                                var dbPl = tortenixDB?.Query<Core.Database.Tables.Pl>("SELECT ID FROM Pl WHERE IdServer=? LIMIT 1", (int)prop.GetValue(entry)).FirstOrDefault();

                                if (dbPl != null)
                                {
                                    prop.SetValue(entry, dbPl.ID);
                                }
                            }
                        }

                        tortenixDB?.InsertOrReplaceAll(table.Entries);
                        break;
                    default:
                        // Any other table is written as received, with no id translation.
                        tortenixDB?.InsertOrReplaceAll(table.Entries);
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception records the error and closes the connection. Rows already committed
                // by an earlier batch in the same branch remain.
                taskResult.SetError(ErrorCode.DatabaseUnhandledException, ex);
                TaskResultHandling(false, closeConnection: true, checkDBConnections: false, null, null,
                    reconnectDatabase: false);
            }
        }


        public bool HasTextModules(int idFr)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                var result = false;
                // LIMIT 1 is enough because only existence matters: true when any Tb row has IDFr
                // equal to idFr, false otherwise or when the connection is still null.
                var tb = tortenixDB?.Query<Core.Database.Tables.Tb>("SELECT ID FROM Tb WHERE IDFr=? LIMIT 1", idFr);

                if (tb != null && tb.Count > 0)
                {
                    result = true;
                }
                return result;
            }
        }
    }
}
