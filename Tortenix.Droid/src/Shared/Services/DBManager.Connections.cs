/*
 * Manages the two SQLite connections of DBManager: the per-user database in tortenixDB and
 * LocalUsers.db in localUsersDB. It also deletes rows whose IDs the server no longer lists.
 * Methods that need tortenixDB reopen it when it is null, but reopening opens nothing while no
 * user is logged in, so later calls go through ?. on a connection that may still be null. An
 * exception caught here is recorded in taskResult and followed by TaskResultHandling rather than
 * passed to the caller. The close methods null their fields, so the next reopen builds a fresh
 * connection from IFileService and ISQLiteService.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MvvmCross;
using Tortenix.Core.Database;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Settings;
using SQLite;
using static Tortenix.Core.Utils.Enums;

namespace Tortenix.Shared.Services
{
    /// <summary>
    /// Moved from DBManager.QueriesAndXmlExport.cs: the members the Core copy of DBManager lacks (close, reopen, clean-up); their
    /// ErrorCode.DatabaseError, which the Core's ErrorCode lacks, is ErrorCode.OTHER_ERROR here.
    /// </summary>
    public sealed partial class DBManager : IDatabaseService
    {
        /// <summary>
        /// Runs entirely under locker, so it cannot overlap another locked DBManager call. The
        /// upper-cased table name chooses the deletion rule: a fixed rule for PK and
        /// CKZUSATZFELDER, no deletion for the two risk tables, and a generic key lookup for every
        /// other table.
        /// </summary>
        public void DeleteObsoleteData(TableIDs tableIDs)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                Trace.Info("Tabelle Löschen: " + tableIDs.Description.Name);

                // pro Tabelle checken, ob ihre Id noch in der Liste liegt falls nicht dann Eintrag löschen
                PropertyInfo propId = null;
                if (tableIDs.Description.Name.ToUpper().Equals("RISIKOWERTE"))
                {
                    //Keine Aktion, Richtiger Test erfolgt in Risikobewertung bei Neuanlage
                }
                else if (tableIDs.Description.Name.ToUpper().Equals("RMRISIKOWERT"))
                {
                    //Keine Aktion, Richtiger Test erfolgt in Risikobewertung bei Neuanlage
                }
                else if (tableIDs.Description.Name.ToUpper().Equals("PK"))
                {
                    try
                    {
                        // Only rows with IdServer above 0 are candidates, so rows that never got a
                        // server ID survive. Example: IDs {5, 7} and rows with IdServer 0, 5 and 9
                        // delete only the row with 9.
                        propId = tableIDs.Description.Type.GetProperty("IdServer");
                        // This return leaves the lock straight away and skips TaskResultHandling
                        // at the end of the method.
                        if (propId == null)
                            return;

                        var pks = tortenixDB?.Query<Pk>("SELECT ID, IdServer FROM Pk");

                        foreach (var pk in pks.Where(entry => (entry.IdServer > 0) && (!tableIDs.IDs.Contains(entry.IdServer))))
                            tortenixDB?.Delete(pk);
                    }
                    catch (Exception ex)
                    {
                        taskResult.SetError(ErrorCode.OTHER_ERROR, ex, "Eigenschaft IdServer nicht gefunden");
                    }
                }
                else if (tableIDs.Description.Name.ToUpper().Equals("CKZUSATZFELDER"))
                {
                    try
                    {
                        propId = tableIDs.Description.Type.GetProperty("IDCK");
                        var propIdAlt = tableIDs.Description.Type.GetProperty("IDZusatzfelder");
                        if (propId == null || propIdAlt == null)
                            return;

                        var obsoleteCKZusatzfeldData = tortenixDB?.Query<CKZusatzfelder>("SELECT * FROM CKZusatzfelder");

                        // The key compared is the digits of IDCK followed by those of
                        // IDZusatzfelder, read as one long: IDCK 12 and IDZusatzfelder 3 give 123.
                        // Every row whose key is missing from IDs is deleted, with no filter like
                        // the one used for Pk.
                        foreach (var ckzusatzfelder in obsoleteCKZusatzfeldData.Where(r => (!tableIDs.IDs.Contains(Convert.ToInt64(string.Concat(r.IDCK, r.IDZusatzfelder))))))
                            tortenixDB?.Delete(ckzusatzfelder);
                    }
                    catch (Exception ex)
                    {
                        taskResult.SetError(ErrorCode.OTHER_ERROR, ex, "Eigenschaft IdServer nicht gefunden");
                    }
                }
                else
                {
                    try
                    {
                        // GetProperty matches names case-sensitively, so the key is tried as id,
                        // then Id, then ID. A type with none of these properties deletes nothing.
                        propId = tableIDs.Description.Type.GetProperty("id");
                        if (propId == null)
                            propId = tableIDs.Description.Type.GetProperty("Id");
                        if (propId == null)
                            propId = tableIDs.Description.Type.GetProperty("ID");

                        if (propId != null)
                        {
                            var tableName = tableIDs.Description.Name;

                            // For table T, key Id and IDs 1, 2, 3 this builds SELECT Id FROM T
                            // WHERE Id NOT IN (1, 2, 3). The IDs are written into the SQL text
                            // rather than passed as parameters.
                            var sql = "SELECT " +
                                      propId.Name +
                                      " FROM " +
                                      tableName +
                                      " WHERE " +
                                      propId.Name +
                                      " NOT IN (" +
                                      string.Join(", ", tableIDs.IDs) +
                                      ")";

                            // Querying with the table's mapping returns objects of
                            // tableIDs.Description.Type. That lets each entry be read through
                            // propId and passed to Delete.
                            var obsoleteEntries = tortenixDB?.Query(tortenixDB?.GetMapping(tableIDs.Description.Type), sql);

                            // The three sets are matched against the lower-cased table name. A
                            // table found there has dependent rows in Ck, Cl or Pk that point to
                            // it through the column ID plus the table name, e.g. IDT for table T.
                            var hasCkAssignments = ckForeignKeys.Contains(tableName.ToLower());
                            var hasClAssignments = clForeignKeys.Contains(tableName.ToLower());
                            var hasPkAssignments = pkForeignKeys.Contains(tableName.ToLower());
                            var foreignKeyColumn = "ID" + tableIDs.Description.Name;

                            foreach (var entry in obsoleteEntries)
                            {
                                // Unboxing needs the key property to be an int. Any other type
                                // throws here, and the catch ends the deletion for the rest of
                                // this table.
                                var id = (int) propId.GetValue(entry);
                                // Dependent rows go first: Ck and Cl rows are deleted through SQL,
                                // matching Pk rows are passed one at a time to DeletePk, and only
                                // then is the entry itself deleted.
                                if (hasCkAssignments)
                                    tortenixDB?.Query<Ck>("DELETE FROM Ck where " + foreignKeyColumn + "=?", id);
                                if (hasClAssignments)
                                    tortenixDB?.Query<Cl>("DELETE FROM Cl where " + foreignKeyColumn + "=?", id);
                                if (hasPkAssignments)
                                {
                                    var filtered = tortenixDB?.Query<Pk>("SELECT Pk.ID FROM Pk where " + foreignKeyColumn + "=?", id);
                                    foreach (var row in filtered)
                                        DeletePk(row.ID);
                                }

                                tortenixDB?.Delete(entry);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        taskResult.SetError(ErrorCode.OTHER_ERROR, ex, "Fehler Sync Schritt 4 Loeschroutine");
                    }
                }

                TaskResultHandling();
            }
        }

        public string GetCurrentUserTortenixDbPath()
        {
            try
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                var result = "";
                
                // If there is no current user, ReopenTortenixDatabase leaves tortenixDB null, and the
                // result stays the empty string.
                if (tortenixDB != null)
                    result = tortenixDB?.DatabasePath;

                return result;
            }
            catch (Exception ex)
            {
                // Only this error path reaches TaskResultHandling; a normal return skips it.
                taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
            }

            TaskResultHandling();
            return "";
        }

        public bool CloseDatabases()
        {
            try
            {
                // If closing tortenixDB throws, localUsersDB is not closed in this pass and
                // neither field is nulled.
                tortenixDB?.Close();
                localUsersDB?.Close();
                tortenixDB = null;
                localUsersDB = null;
                return true;
            }
            catch (SQLiteException sqlException)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, sqlException, "Fehler bei Datenbank schließen");
                if (tortenixDB != null)
                {
                    // After a failed close, the busy timeout is cut to 10 ms and both databases
                    // are closed again. CloseDatabases calls itself as long as closing keeps
                    // throwing SQLiteException and tortenixDB is still set.
                    tortenixDB.BusyTimeout = TimeSpan.FromMilliseconds(10);
                    CloseDatabases();
                }
            }

            TaskResultHandling();
            // False comes back after any failure, even when the retry in the catch succeeded,
            // because the result of that call is ignored.
            return false;
        }

        public bool CloseTortenixDatabase()
        {
            try
            {
                // When tortenixDB is already null, this returns false without recording an error,
                // after TaskResultHandling.
                if (tortenixDB != null)
                {
                    tortenixDB?.Close();
                    tortenixDB = null;
                    return true;
                }
            }
            catch (SQLiteException sqlException)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, sqlException, "Fehler bei Datenbank schließen");
                if (tortenixDB != null)
                {
                    tortenixDB.BusyTimeout = TimeSpan.FromMilliseconds(10);
                    // A failure here also closes the local users database, not only tortenixDB.
                    CloseDatabases();
                }
            }

            TaskResultHandling();
            return false;
        }

        public bool CloseLocalUserDatabase()
        {
            try
            {
                // Unlike CloseTortenixDatabase, this returns true when localUsersDB was already
                // null.
                localUsersDB?.Close();
                localUsersDB = null;
                return true;
            }
            catch (SQLiteException sqlException)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, sqlException, "Fehler bei Datenbank schließen");
                if (localUsersDB != null)
                {
                    localUsersDB.BusyTimeout = TimeSpan.FromMilliseconds(10);
                    CloseDatabases();
                }
            }

            TaskResultHandling();
            return false;
        }

        public void ReopenTortenixDatabase()
        {
            try
            {
                // Without a logged-in user (ID below 1) no database is opened and tortenixDB stays
                // null. That is why callers use ?. after reopening.
                if (AppSettings.CurrentUserID < 1)
                    return;

                var fs = Mvx.IoCProvider.Resolve<IFileService>();
                // The old connection is closed before the field is replaced.
                if (tortenixDB != null)
                    CloseTortenixDatabase();

                // The path depends only on CurrentUserID, which has been checked to be 1 or more
                // at this point.
                var pathTortenixDb = fs.GetCurrentUserTortenixDatabasePath(AppSettings.CurrentUserID);
                tortenixDB =
                    Mvx.IoCProvider.Resolve<ISQLiteService>()
                        .GetConnection(pathTortenixDb);

                //Wird zur Erstellung von Transaktionen aus der TorteNixDB gebraucht
                tortenixDBConnectionString = string.Format("Data Source={0};", pathTortenixDb);
            }

            catch (Exception ex)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
            }

            // Every path runs TaskResultHandling except the early return when no user is logged
            // in.
            TaskResultHandling();
        }

        public void ReopenLocalUserDatabase()
        {
            try
            {
                if (localUsersDB != null)
                    CloseLocalUserDatabase();

                var fs = Mvx.IoCProvider.Resolve<IFileService>();
                // LocalUsers.db lies in the file service's root directory and is opened whatever
                // CurrentUserID is, so it does not depend on a login.
                var pathLocalUser = Path.Combine(fs.RootDirectoryPath, "LocalUsers.db");
                localUsersDB =
                    Mvx.IoCProvider.Resolve<ISQLiteService>()
                        .GetConnection(pathLocalUser);

                localUserDBConnectionString = string.Format("Data Source={0};", pathLocalUser);
                Trace.Info("ReopenLocalUserDatabase - Datenbankverzeichnis: " + localUsersDB?.DatabasePath);
            }
            catch (Exception ex)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
            }

            TaskResultHandling();
        }

        /// <summary>
        /// Se alle angegebenen Tables in der aktuellen Datenbank an.
        /// Sofern diese bereits vorhanden sind, werden sie ignoriert
        /// </summary>
        /// <param name="connection">Verbindung zu einer Datenbank</param>
        /// <param name="tables">Tabelle die erstellt werden soll</param>
        private void CreateTables(SQLiteConnection connection, List<string> tables)
        {
            try
            {
                // Tables are created in list order, so tables before a failing name stay created.
                foreach (var table in tables)
                {
                    // Each name must be the class name of a type in the namespace
                    // Tortenix.Core.Database.Tables, in the assembly that holds LocalUser. An unknown
                    // name gives a null type, and CreateTable fails with it. That stops the
                    // remaining tables, and the error is reported through taskResult.
                    Assembly dbTables = Assembly.GetAssembly(typeof(LocalUser));
                    connection.CreateTable(dbTables.GetType("Tortenix.Core.Database.Tables." + table));
                }
            }
            catch (Exception ex)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
            }

            TaskResultHandling();
        }
    }
}
