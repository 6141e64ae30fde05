/*
 * Opens the SQLite connections that DBManager keeps, the LocalUsers.db connection and the per-user
 * tortenixDB connection, and creates their tables before anything else reads them. It then brings
 * the per-user database through numbered update steps, whose progress is stored in
 * DBProperties.localDBVersion. After that it runs a one-off Zusatzfelder mapping update, which is
 * tracked by the VersionWeb of the "Tortenix 4" SyLiz row. InitLocalTortenixDatabase drives this
 * order: close the old connection, open the user's file, create tables, store the connection
 * string, then await DatenbankUpdate. Most methods catch their own exceptions, record them in
 * taskResult as OTHER_ERROR and call TaskResultHandling instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using MvvmCross;
using Tortenix.Core.Database;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Extensions;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils.Settings;
using Tortenix.Core.Utils;
using SQLite;
using static Tortenix.Core.Utils.Constants;
using static Tortenix.Core.Utils.Enums;
namespace Tortenix.Shared.Services
{
    public sealed partial class DBManager : IDatabaseService
    {
        #region Public   

        /// <summary>
        /// Datenbank Datei anlegen falls Diese nicht vorhanden sind, Verbindung zur Datenbank aufbauen
        /// </summary>
        private void InitLocalUsersDB()
        {
            // An exception from resolving services, opening the file or creating tables is
            // recorded in taskResult, and TaskResultHandling still runs after the try block.
            try
            {
                // Any previous connection is closed before the field is reassigned, so calling
                // this again does not leave the old connection open.
                if (localUsersDB != null)
                {
                    CloseLocalUserDatabase();
                }
                IFileService fileService = Mvx.IoCProvider.Resolve<IFileService>();
                // The file sits directly in the file service's root directory and does not depend
                // on a user id.
                string localUserDBPath = System.IO.Path.Combine(fileService.RootDirectoryPath, "LocalUsers.db");
                localUsersDB = Mvx.IoCProvider.Resolve<ISQLiteService>().GetConnection(localUserDBPath);
                //WICHTIG Muss erst die tabellen angelegt werden dann sonst error no such table
                CreateTables(localUsersDB, LocalUsersTableOrder);
                // Set only after table creation succeeds; if an earlier step throws, the field
                // keeps its previous value.
                localUserDBConnectionString = $"Data Source={localUserDBPath};";
                Trace.Info($"InitLocalUserDB Datenbankverzeichnis: {localUsersDB?.DatabasePath}");
            }
            catch (Exception e)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, e);
            }

            TaskResultHandling(false, true);
        }

        /// <summary>
        /// Lokale Datenbank schrittweise auf den aktuellen Versionsstand aktualisieren
        /// </summary>
        private async Task<bool> DatenbankUpdate(LocalUser user)
        {
            // The steps are separate ifs, not else-ifs, so a database at 0.00 can pass through
            // every step in one call. Each successful step raises localDBVersion, which makes the
            // next condition true. If a step fails, the version stays where it is, all later steps
            // are skipped, and the same step runs again on the next call.
            try
            {
                DBProperties dbProperties = getDBPorperties();
                // Versions are compared as decimals. For example, a stored 0.02 skips the first
                // two blocks and starts with LocalDBUpdate003.
                if (dbProperties.localDBVersion == Convert.ToDecimal(0.00))
                {
                    if (LocalDBUpdate001())
                    {
                        dbProperties.localDBVersion = Convert.ToDecimal(0.01);
                        // The new version is saved after each step, so a later failure does not
                        // make completed steps run again.
                        UpdateEntryLocalDB(dbProperties);
                    }
                }
                if (dbProperties.localDBVersion == Convert.ToDecimal(0.01) )
                {
                    if (LocalDBUpdate002())
                    {
                        dbProperties.localDBVersion = Convert.ToDecimal(0.02);
                        UpdateEntryLocalDB(dbProperties);
                    }
                }
                if (dbProperties.localDBVersion == Convert.ToDecimal(0.02))
                {
                    if (LocalDBUpdate003())
                    {
                        dbProperties.localDBVersion = Convert.ToDecimal(0.03);
                        UpdateEntryLocalDB(dbProperties);
                    }
                }
                if (dbProperties.localDBVersion == Convert.ToDecimal(0.03))
                {
                    if (LocalDBUpdate004())
                    {
                        dbProperties.localDBVersion = Convert.ToDecimal(0.04);
                        UpdateEntryLocalDB(dbProperties);
                    }
                }
                if (AppSettings.ServerVersion >= new Version("5.8.0.0") && dbProperties.localDBVersion == Convert.ToDecimal(0.04))
                {
                    bool isSuccess = await LocalDBUpdate005(user);
                    if (isSuccess)
                    {
                        dbProperties.localDBVersion = Convert.ToDecimal(0.05);
                        UpdateEntryLocalDB(dbProperties);
                    }
                    else
                    {
                        // Unlike steps 1 to 4, a failure here returns at once, which skips the
                        // 1.77 check and TaskResultHandling. InitLocalTortenixDatabase then
                        // returns false as well.
                        return false;
                    }
                }
                // Without a "Tortenix 4" entry in SyLiz, the 1.77 mapping update is skipped entirely.
                SyLiz program = GetSyLizByProgramm(@"Tortenix 4");
                if (program == null)
                    return true;

                decimal version = program.VersionWeb;

                // 3.0 bis 3.2 Fassungen  mit Versionsnummer >= 1.77 brauchen nichts weiter zu tun
                // Container mit einer Serverversion 5.1 ist erst ab Tortenix 2.x möglich und kann somit niemals mit einer alten Datenbank verwendet werden
                if (version >= 1.77m || !Constants.IsContainerApp && AppSettings.ServerVersion <= new Version("5.0.1.19"))
                    return true;

                // If the mapping update fails, the method still returns true but VersionWeb stays
                // below 1.77, so the update is tried again on the next call.
                if (!UpdateTo177())
                    return true;

                // Storing 1.77 marks the mapping update as done, and later calls return at the
                // version check above.
                program.VersionWeb = 1.77m;
                UpdateEntry(program);
            }
            catch (Exception e)
            {
                // After a caught exception the method continues to TaskResultHandling and returns
                // true.
                taskResult.SetError(ErrorCode.OTHER_ERROR, e);
            }

            TaskResultHandling(false, true);
            return true;
        }


        private void DatenbankUpdateEnde()
        {
        }

        /// <summary>
        /// Neuer Spalte in Messtechnik_nummern "Zusatzinfo" Bezeichnung Anzeigetext
        /// </summary>
        public bool LocalDBUpdate001()
        {
            // Every Pk row from GetAllPk gets Zusatzinfo "N.N", replacing any value it had, and is
            // written back one row at a time. On an exception the error is reported and false is
            // returned; rows already written stay updated.
            try
            {
                // Neuer Eintrag muss aktualisiert werden
                List<Pk> pks = GetAllPk();
                foreach (Pk item in pks)
                {
                    item.Zusatzinfo = @"N.N";
                    UpdateEntry(item);
                }
            }
            catch (Exception e)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                TaskResultHandling(false, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Neuer Spalte in Pruefliste "excel_anhang_art" Excel Anhang mit der bezeichnung ".xlsm"
        /// </summary>
        public bool LocalDBUpdate002()
        {
            // For each Pl row, the Fr found by IDFr decides the value: a null Anhang gives
            // KeinExcel, any other Anhang gives ExcelAusFrage.
            try
            {
                // Neuer Eintrag muss aktualisiert werden
                List<Pl> pl = GetAllPl();
                foreach (Pl item in pl)
                {
                    Fr fr = GetFrByID(item.IDFr);
                    if (fr !=  null)
                    {
                        if (fr.Anhang == null)
                        {
                            item.ExcelAnhangArt = (int)ExcelAnhangArt.KeinExcel;
                        }
                        else
                        {
                            item.ExcelAnhangArt = (int)ExcelAnhangArt.ExcelAusFrage;
                        }
                        // Only rows whose Fr was found are written; Pl rows without a matching Fr
                        // are left unchanged.
                        UpdateEntry(item);
                    }
                }
            }
            catch (Exception e)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                TaskResultHandling(false, true);
                return false;
            }
            return true;
        }
        /// <summary>
        /// setze Durchgefuehrt = true wenn Massnahme oder Beanstandungen Gefüllt ist
        /// </summary>
        public bool  LocalDBUpdate003()
        {
            // Only rows returned by GetAllCommentPl are checked. A row is marked as done when it
            // is not Entfaellt and Massnahme or Beanstandungen is not the empty string. Rows
            // already marked are not written again.
            try
            {
                // Neuer Eintrag muss aktualisiert werden
                List<Pl> pl = GetAllCommentPl();
                foreach (Pl item in pl)
                {
                    if (!item.Entfaellt)
                    {
                        // The comparison is against string.Empty only, so a null Massnahme or
                        // Beanstandungen also counts as filled.
                        if (item.Massnahme != string.Empty || item.Beanstandungen != string.Empty)
                        {
                            if (!item.Durchgefuehrt)
                            {
                                item.Durchgefuehrt = true;
                                UpdateEntry(item);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                TaskResultHandling(false, true);
                return false;
            }
            return true;
        }

        /// <summary>
        ///  Neuer Spalte in Prüfliste "DynamischerRisikofaktor" Flag, das angibt, ob Records aus der CK für den Dyn Risikofaktor aktualisier werden sollen oder nicht.
        /// </summary>
        public bool  LocalDBUpdate004()
        {
            // Unlike the earlier steps, this one runs a single raw UPDATE statement instead of
            // loading and writing rows one by one.
            try
            {
                //Zuvor vorhandene Risikofaktoren m-x als neu zu berechnende Faktoren markieren
                if (tortenixDB != null)
                {
                    // The statement has no WHERE clause, so it flags every PL row. If tortenixDB is
                    // null, nothing runs and the step still reports success.
                    tortenixDB.Execute($"UPDATE PL Set DynamischerRisikofaktor = 1");
                }
               
            }
            catch (Exception e)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                TaskResultHandling(false, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Server 5.8: sends the pending checklists, then rebuilds Fi with NummerAlpha
        /// </summary>
        private Task<bool> LocalDBUpdate005(LocalUser user)
        {
            // Its result decides whether DatenbankUpdate records version 0.05 or returns false.
            return PKsInDatenÜbernehmen(user);
        }

        /// <summary>
        /// Fehlende Zusatzfelder-Zuordnungen für alle CK und PK Einträge anlegen
        /// </summary>
        private bool UpdateTo177()
        {
            // Builds one SQL script that adds every missing mapping: each CK and each PK gets a
            // row for each Zusatzfeld id it lacks. The script then runs through ExecuteNonQuery.
            try
            {
                // ReopenTortenixDatabase is expected to set tortenixDB before the reads that follow.
                if (tortenixDB == null) { ReopenTortenixDatabase(); }

                // zusatzfelderList is a lazy projection, and it is enumerated again for each CK
                // and PK below.
                IEnumerable<int> zusatzfelderList = GetZusatzfelder(false, false, null).Select(zusatzfeld => zusatzfeld.id);
                IEnumerable<int> ckIds = GetCks().Select(ck => ck.ID);
                IEnumerable<int> pkIds = GetAllPk().Select(pk => pk.ID);

                // Existing mappings are grouped into one id list per CK; for example, rows (5,1)
                // and (5,2) become 5 → [1,2].
                Dictionary<int, List<int>> ckZusatzfelderDic = GetCkZusatzfelder()
                    .GroupBy(zuordnung => zuordnung.IDCK)
                    .ToDictionary(gruppe => gruppe.Key, gruppe => gruppe.Select(zuordnung => zuordnung.IDZusatzfelder).ToList());
                Dictionary<int, List<int>> pkZusatzfelderDic = GetPkZusatzfelder()
                    .GroupBy(zuordnung => zuordnung.IDPK)
                    .ToDictionary(gruppe => gruppe.Key, gruppe => gruppe.Select(zuordnung => zuordnung.IDZusatzfelder).ToList());

                StringBuilder sql = new StringBuilder();

                // A CK's missing ids are all Zusatzfeld ids not in its list, and a CK with no
                // entry gets all of them. When no CK mapping exists at all, the full list is used
                // unfiltered. Each pair becomes a tuple text such as "(5, 3)", and the sequence
                // goes to SplitList with a size of 100.
                IEnumerable<IEnumerable<string>> ckValueBlocks = Tortenix.Core.Extensions.CollectionExtensions.SplitList(
                    ckIds.Select(idCk => new
                        {
                            IDCK = idCk,
                            FehlendeZusatzfelder = ckZusatzfelderDic.Count != 0
                                ? zusatzfelderList.Where(idZusatzfeld => !ckZusatzfelderDic.ContainsKey(idCk) || !ckZusatzfelderDic[idCk].Contains(idZusatzfeld)).ToList()
                                : zusatzfelderList
                        })
                        .SelectMany(eintrag => eintrag.FehlendeZusatzfelder, (eintrag, idZusatzfeld) => $"({eintrag.IDCK}, {idZusatzfeld})"),
                    100);
                foreach (IEnumerable<string> block in ckValueBlocks)
                {
                    // Each block becomes one multi-row statement, for example "insert into
                    // CKZusatzfelder(IDCK, IDZusatzfelder) values (5, 3), (5, 4);" followed by a
                    // line break.
                    sql.Append("insert into CKZusatzfelder(IDCK, IDZusatzfelder) values ");
                    sql.Append(string.Join(", ", block));
                    sql.AppendLine(";");
                }

                // PK mappings are built the same way, but each tuple also carries an empty Inhalt,
                // as in "(7, 3, '')".
                IEnumerable<IEnumerable<string>> pkValueBlocks = Tortenix.Core.Extensions.CollectionExtensions.SplitList(
                    pkIds.Select(idPk => new
                        {
                            IDPK = idPk,
                            FehlendeZusatzfelder = pkZusatzfelderDic.Count != 0
                                ? zusatzfelderList.Where(idZusatzfeld => !pkZusatzfelderDic.ContainsKey(idPk) || !pkZusatzfelderDic[idPk].Contains(idZusatzfeld)).ToList()
                                : zusatzfelderList
                        })
                        .SelectMany(eintrag => eintrag.FehlendeZusatzfelder, (eintrag, idZusatzfeld) => $"({eintrag.IDPK}, {idZusatzfeld}, '')"),
                    100);
                foreach (IEnumerable<string> block in pkValueBlocks)
                {
                    sql.Append("insert into PKZusatzfelder (IDPK, IDZusatzfelder, Inhalt) values ");
                    sql.Append(string.Join(", ", block));
                    sql.AppendLine(";");
                }

                // The whole script runs as one command on tortenixDB. Exceptions are caught inside
                // ExecuteNonQuery, which then returns 0.
                int affectedRows = ExecuteNonQuery(sql.ToString());
                // When nothing is missing, the script is empty and the method reports success.
                // Otherwise, success needs at least one affected row.
                return string.IsNullOrEmpty(sql.ToString()) || affectedRows > 0;
            }
            catch (Exception e)
            {
                // This is the only step that passes false, false to TaskResultHandling.
                taskResult.SetError(ErrorCode.OTHER_ERROR, e);
                TaskResultHandling(false, false);
                return false;
            }
        }

        /// <summary>
        /// Es kann eine von der ausgewählten Prüfliste abweichende Datenbankverbindung zugewiesen werden
        /// </summary>
        /// <param name="path"></param>
        public void SwitchDatabase(string path)
        {
            // Unlike InitLocalTortenixDatabase, this creates no tables, runs no update steps and
            // leaves tortenixDBConnectionString unchanged.
            try
            {
                if (tortenixDB != null)
                {
                    CloseTortenixDatabase();
                }
                tortenixDB = Mvx.IoCProvider.Resolve<ISQLiteService>().GetConnection(path);
                Trace.Info($"Datenbankverzeichnis gewechselt {tortenixDB?.DatabasePath}");
            }
            catch (Exception e)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, e);
            }

            TaskResultHandling(false, true);
        }

        public async Task<bool> InitLocalTortenixDatabase(int currentUserID, LocalUser user)
        {
            // The order matters: tables must exist before DatenbankUpdate reads DBProperties and
            // the other tables. The method returns false only when DatenbankUpdate does, and then
            // skips TaskResultHandling here. After a caught exception it still returns true.
            try
            {
                IFileService fileService = Mvx.IoCProvider.Resolve<IFileService>();
                // falls noch ne DB-Connection nach Abmeldung off ist...
                if (tortenixDB != null)
                {
                    CloseTortenixDatabase();
                }
                // currentUserID is used only to pick this user's database file.
                string localUserPath = fileService.GetCurrentUserTortenixDatabasePath(currentUserID);
                tortenixDB = Mvx.IoCProvider.Resolve<ISQLiteService>().GetConnection(localUserPath);
                Trace.Info($"Datenbankpfad: {tortenixDB?.DatabasePath}");
                //WICHTIG Muss erst die tabelle angelegt werden dan enfalls error mit no such table
                CreateTables(tortenixDB, TortenixTableOrder);
                tortenixDBConnectionString = $"Data Source={localUserPath};";
                bool isSuccess = await DatenbankUpdate(user);
                if (!isSuccess)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, e);
            }

            TaskResultHandling(false, true);
            return true;
        }

        /// <summary>
        /// Reads the last AUTOINCREMENT value that SQLite stored for the table in sqlite_sequence.
        /// Returns -1 when the connection is still null after the reopen.
        /// </summary>
        private int GetLastIdInTortenixTable(string tableName)
        {
            if (tortenixDB == null) { ReopenTortenixDatabase(); }
            return tortenixDB?.ExecuteScalar<int>("SELECT seq FROM sqlite_sequence WHERE name=?", tableName) ?? -1;
        }

        /// <summary>
        /// Same lookup on localUsersDB, but a null connection gives 0 instead of -1.
        /// </summary>
        private int GetLastIdInLocalDbTable(string tableName)
        {
            if (localUsersDB == null) { ReopenLocalUserDatabase(); }
            return localUsersDB?.ExecuteScalar<int>("SELECT seq FROM sqlite_sequence WHERE name=?", tableName) ?? 0;
        }

        /// <summary>
        /// Runs raw SQL on tortenixDB and returns the affected row count. Because the success path
        /// returns inside the try, TaskResultHandling runs only after an exception, and the method
        /// then returns 0.
        /// </summary>
        public int ExecuteNonQuery(string cmd)
        {
            try
            {
                if (tortenixDB == null) ReopenTortenixDatabase();
                SQLiteCommand sqlquery = tortenixDB?.CreateCommand(cmd);
                // If tortenixDB is still null after the reopen, this call throws a
                // NullReferenceException, which is caught and makes the method return 0.
                return sqlquery.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                taskResult.SetError(ErrorCode.OTHER_ERROR, e);
            }

            TaskResultHandling(false, true);
            return 0;
        }

        /// <summary>
        /// True when the list is null or has no elements.
        /// </summary>
        private bool CheckIfNullOrEmpty(IList list)
        {
            bool isNullOrEmpty = false;
            if (list == null || list.Count == 0) isNullOrEmpty = true;
            return isNullOrEmpty;
        }

        /// <summary>
        /// Returns the first element, or null for a null or empty list, since the class constraint
        /// makes default equal to null.
        /// </summary>
        private T FirstOrDefault<T>(IList<T> list) where T : class
        {
            T result = default;
            if (list != null && list.Count > 0)
            {
                result = list[0];
            }
            return result;
        }

        #endregion
    }
}
