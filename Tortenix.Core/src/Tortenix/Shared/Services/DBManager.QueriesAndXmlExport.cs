/*
 * Moves checklist data between server payloads, the local SQLite database and XML export files.
 * InsertOrUpdateEntries stores incoming table rows and first turns server ids into local row ids,
 * so rows received later can point at Pk and Pl rows saved earlier. A few small queries answer
 * yes/no questions or run SQL supplied by the caller. The export methods read Pk rows and their
 * dependent PKZusatzfelder, Pl, PL_TB and PLAnhang rows (or Log rows) into DataTables, or
 * serialize whole Pk objects, write one XML file per table or per Pk, and return a map from key to
 * file name. Most public methods take locker, every one reopens the database when tortenixDB is
 * null, and results are reported through a TaskResult.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using MvvmCross;
using Mono.Data.Sqlite;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.DBExtensions;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using SQLite;

namespace Tortenix.Shared.Services
{
    public sealed partial class DBManager : IDatabaseService
    {
        /// <summary>
        /// Stores one downloaded table in the local database. A row already present keeps its local
        /// ID, so the replace overwrites it; other rows are inserted. Rows are found by IdServer,
        /// or by the IDCK/IDZusatzfelder pair for CKZusatzfelder. Foreign keys that still hold
        /// server ids are rewritten to local ids, so Pk must be stored before Pl and
        /// PKZusatzfelder, and Pl before PL_TB and PLAnhang. Errors are not thrown to the caller
        /// but recorded in taskResult.
        /// </summary>
        public void InsertOrUpdateEntries(Tortenix.Core.Database.Table table, Action<string> infoCallback = null)
        {
            if (tortenixDB == null)
                ReopenTortenixDatabase();

            // When table is null, or CheckIfNullOrEmpty reports its entries, the method returns
            // without writing anything and without touching taskResult.
            if (table == null)
                return;

            if (CheckIfNullOrEmpty(table.Entries))
                return;

            try
            {
                // Desciption.Name must match a case label exactly. Any other name falls to the
                // default branch, which replaces rows by their own keys and translates no ids.
                switch (table.Desciption.Name)
                {
                    case "Pk":
                        var pksToInsert = new List<Pk>();
                        var pksToUpdate = new List<Pk>();
                        foreach (var entry in (table.Entries as List<Pk>))
                        {
                            // Finds the local copy of this server row by IdServer. Only its ID is
                            // used, and LIMIT 1 means the first matching row wins if several share
                            // the same IdServer.
                            var dataPk = FirstOrDefault(tortenixDB?.Query<Pk>("SELECT ID,AeDat FROM Pk WHERE IdServer=? LIMIT 1", entry.IdServer));
                            // Every incoming Pk is marked with AufServerAktuell = 1, whether it is
                            // new or already stored.
                            entry.AufServerAktuell = 1;

                            if (dataPk != null)
                            {
                                // Copying the local ID onto the incoming entry makes
                                // InsertOrReplaceAll overwrite that row instead of adding a second
                                // row with the same IdServer.
                                entry.ID = dataPk.ID;
                                pksToUpdate.Add(entry);
                            }
                            else
                            {
                                pksToInsert.Add(entry);
                            }
                        }

                        // New rows are inserted before existing ones are replaced; either list may
                        // be empty.
                        tortenixDB.InsertAll(pksToInsert);
                        tortenixDB.InsertOrReplaceAll(pksToUpdate, true);

                        break;

                    case "Pl":

                        var plsToInsert = new List<Pl>();
                        var plsToUpdate = new List<Pl>();
                        foreach (var pl in (table.Entries as List<Pl>))
                        {
                            // IDPk arrives holding the server id of the parent Pk and is swapped
                            // for the local Pk.ID. Example: IDPk 5012, with a local Pk whose
                            // IdServer is 5012 and whose ID is 17, becomes 17. If no such Pk is
                            // stored yet, IDPk keeps the server value.
                            var dataPk = FirstOrDefault(tortenixDB?.Query<Pk>("SELECT ID FROM Pk WHERE IdServer=? LIMIT 1", pl.IDPk));

                            if (dataPk != null)
                            {
                                pl.IDPk = dataPk.ID;
                            }

                            // Pl rows are matched on their own IdServer, the same way Pk rows are.
                            var dataPl = FirstOrDefault(tortenixDB?.Query<Pl>("SELECT ID FROM Pl WHERE IdServer=? LIMIT 1", pl.IdServer));
                            if (dataPl != null)
                            {
                                pl.ID = dataPl.ID;
                                plsToUpdate.Add(pl);
                            }
                            else
                            {
                                plsToInsert.Add(pl);
                            }
                        }

                        tortenixDB.InsertAll(plsToInsert);
                        tortenixDB.InsertOrReplaceAll(plsToUpdate, true);

                        break;

                    case "CKZusatzfelder":

                        var ckzToInsert = new List<CKZusatzfelder>();
                        var ckzToUpdate = new List<CKZusatzfelder>();
                        foreach (var ckz in (table.Entries as List<CKZusatzfelder>))
                        {
                            // CKZusatzfelder have no server id lookup here. The pair IDCK and
                            // IDZusatzfelder serves as the row's identity, and no foreign key is
                            // translated.
                            var query = tortenixDB?.Query<CKZusatzfelder>("SELECT id FROM CKZusatzfelder WHERE IDCK = ? and IDZusatzfelder = ? LIMIT 1", ckz.IDCK, ckz.IDZusatzfelder);
                            var dataCkz = FirstOrDefault(query);
                            if (dataCkz != null)
                            {
                                ckz.id = dataCkz.id;
                                ckzToUpdate.Add(ckz);
                            }
                            else
                            {
                                ckzToInsert.Add(ckz);
                            }
                        }

                        tortenixDB.InsertAll(ckzToInsert);
                        tortenixDB.InsertOrReplaceAll(ckzToUpdate, true);
                        break;

                    case "PKZusatzfelder":

                        // PKZusatzfelder only get IDPK translated from server id to local Pk.ID.
                        // An unmatched IDPK keeps its server value.
                        foreach (var pkz in (table.Entries as List<PKZusatzfelder>))
                        {
                            var dataPk = FirstOrDefault(tortenixDB?.Query<Pk>("SELECT ID FROM Pk WHERE IdServer=? LIMIT 1", pkz.IDPK));

                            if (dataPk != null)
                            {
                                pkz.IDPK = dataPk.ID;
                            }
                        }

                        // All entries go through one InsertOrReplaceAll with no insert/update
                        // split. Whether a row is replaced depends on the key values it arrived
                        // with. The list passed is the same one whose objects the loop changed.
                        tortenixDB.InsertOrReplaceAll(table.Entries, true);
                        break;

                    case "PL_TB":
                    case "PLAnhang":

                        // PL_TB and PLAnhang share this code through reflection. Desciption.Type
                        // must expose a property IDPL holding an int, because its value is cast to
                        // int. Entries of a type without IDPL are stored unchanged.
                        foreach (var entry in table.Entries)
                        {
                            var idPlProperty = table.Desciption.Type.GetProperty("IDPL");

                            if (idPlProperty != null)
                            {
                                // Same translation as for Pl.IDPk: the server id of the parent Pl
                                // becomes its local ID, and an unmatched value stays as it was.
                                var dataPl = FirstOrDefault(tortenixDB?.Query<Pl>("SELECT ID FROM Pl WHERE IdServer=? LIMIT 1", (int)idPlProperty.GetValue(entry)));

                                if (dataPl != null)
                                {
                                    idPlProperty.SetValue(entry, dataPl.ID);
                                }
                            }
                        }

                        tortenixDB?.InsertOrReplaceAll(table.Entries, true);
                        break;

                    default:
                        tortenixDB?.InsertOrReplaceAll(table.Entries, true);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from a branch ends up here, including one from iterating a null
                // list when Entries is not a list of the expected type. Rows written by InsertAll
                // before a later failure stay in the database. The error goes into the shared
                // taskResult and is handed to TaskResultHandling.
                taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                TaskResultHandling();
            }
        }

        /// <summary>
        /// Returns true as soon as one Tb row with the given IDFr exists. LIMIT 1 stops the scan at
        /// the first hit. If tortenixDB is still null after the reopen, data is null and the result
        /// is false.
        /// </summary>
        public bool HasTextModules(int idFr)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                bool hasTextModules = false;
                var data = tortenixDB?.Query<Tb>("SELECT ID FROM Tb WHERE IDFr=? LIMIT 1", idFr);

                if (data != null && data.Count > 0)
                    hasTextModules = true;

                return hasTextModules;
            }
        }

        public bool HasHistory(int idFi, int idFr, int idPl)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                bool hasHistory = false;

                // Looks for any Pl other than idPl with the same IDFr whose parent Pk belongs to
                // idFi and has Status 10 or above, or exactly -20. That Pl must also carry
                // recorded content: Durchgefuehrt nonzero, Art 'K', a Termin after
                // Constants.DefaultDate, or a non-empty Beanstandungen, Massnahme or
                // Verantwortlich. NOT LIKE '' is not true for NULL, so a NULL text column counts
                // as empty.
                var data = FirstOrDefault(tortenixDB?.Query<Pl>("SELECT * FROM Pl INNER JOIN Pk ON Pl.IDPk=Pk.ID AND Pk.IDFi=? AND (Pk.Status >= 10 OR Pk.Status=-20) WHERE (Pl.IDFr=? AND Pl.ID!=?) AND (Pl.Durchgefuehrt!=0 OR Pl.Art ='K' OR Pl.Beanstandungen NOT LIKE '' OR Pl.Massnahme NOT LIKE '' OR Pl.Termin>? OR Pl.Verantwortlich not LIKE '') LIMIT 1", idFi, idFr, idPl, Constants.DefaultDate));
                if (data != null)
                    hasHistory = true;

                return hasHistory;
            }
        }
        /// <summary>
        /// Runs the caller's SQL through the sqlite-net mapping of tableName. The lookup compares
        /// names with case-sensitive Equals, so "PK" and "PL" are first rewritten to the mapped
        /// names "Pk" and "Pl". The rows read are not returned; only true is set on the shared
        /// taskResult field, and that same instance goes back to every caller.
        /// </summary>
        public TaskResult<bool> ExecuteTortenixDBQueryByMapping(string tableName, string query)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                if (tableName.Equals("PK"))
                    tableName = "Pk";
                if (tableName.Equals("PL"))
                    tableName = "Pl";

                var tableMapping = tortenixDB?.TableMappings.FirstOrDefault(e => e.TableName.Equals(tableName));
                if (tableMapping != null)
                {
                    var cursor = tortenixDB?.Query(tableMapping, query);
                    taskResult.SetResult(true);
                }
                else
                {
                    // An unknown table name sets UNDEFINED on the shared taskResult, and the query
                    // is not run.
                    taskResult.SetError(ErrorCode.UNDEFINED, "Tabellenmapping nicht gefunden", "");
                }

                return taskResult;
            }
        }

        /// <summary>
        /// Unlike ExecuteTortenixDBQueryByMapping, this builds a fresh TaskResult on each call, so
        /// callers do not share results. The query runs as given, without parameters. sqlite-net
        /// fills T by matching column names to its properties.
        /// </summary>
        public TaskResult<List<T>> ExecuteTortenixDbQuery<T>(string tableName, string query) where T : new()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                var taskResult = new TaskResult<List<T>>();

                var cursor = tortenixDB?.Query<T>(query);
                taskResult.SetResult(cursor);

                return taskResult;
            }
        }

        /// <summary>
        /// newSenden chooses the export format. When it is true, each Pk id gets its own serialized
        /// Pk XML file. When it is false, one DataTable XML file per table covers all ids. The
        /// whole export holds locker on a pool thread. cancelToken passed to Task.Run only prevents
        /// a start that has not yet happened; after that, the helpers check it themselves.
        /// </summary>
        public Task<TaskResult<Dictionary<string, string>>> WriteTablesToXmlAsync(List<int> idPks, bool newSenden, CancellationToken cancelToken)
        {
            return Task.Run(() =>
            {
                lock (locker)
                {
                    TaskResult<Dictionary<string, string>> result = new TaskResult<Dictionary<string, string>>();

                    if (newSenden)
                        WriteTablesToXmlHelperNew(idPks, cancelToken, result);
                    else
                        WriteTablesToXmlHelper(idPks, cancelToken, result);

                    return result;
                }
            }, cancelToken);
        }

        /// <summary>
        /// Runs the log export on a pool thread under locker. WriteLogsToXmlHelper returns an empty
        /// map for an empty id list instead of failing.
        /// </summary>
        public Task<TaskResult<Dictionary<string, string>>> WriteLogsToXmlAsync(List<int> idLogs, CancellationToken cancelToken)
        {
            return Task.Run(() =>
            {
                lock (locker)
                {
                    TaskResult<Dictionary<string, string>> result = new TaskResult<Dictionary<string, string>>();
                    WriteLogsToXmlHelper(idLogs, cancelToken, result);

                    return result;
                }
            }, cancelToken);
        }

        private void WriteTablesToXmlHelperNew(List<int> idPks, CancellationToken cancelToken, TaskResult<Dictionary<string, string>> result)
        {
            if (tortenixDB == null)
                ReopenTortenixDatabase();

            // Cancellation is checked once, before the loop; a request made while files are being
            // written does not stop the loop.
            if (!cancelToken.IsCancellationRequested)
            {
                Dictionary<string, string> dictionaryFileNameTableName = new Dictionary<string, string>();

                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Pk));

                foreach (int id in idPks)
                {
                    var pk = GetPkByIdForXml(id);
                    // A Pk without a ClGuid gets a new one, saved through UpdateEntry before
                    // serialization. The exported file and the stored row therefore carry the same
                    // guid, and later exports of that Pk reuse it.
                    if (pk.ClGuid == Guid.Empty)
                    {
                        pk.ClGuid = Guid.NewGuid();
                        UpdateEntry(pk);
                    }

                    // Example: id 42 gives 42Checkliste.xml in the checklist zip directory; a
                    // StreamWriter opened on a path overwrites an existing file.
                    string fileName = id + "Checkliste.xml";

                    TextWriter textWriter = new StreamWriter(Path.Combine(Mvx.IoCProvider.Resolve<IFileService>().ChechklistZipDirectory, fileName));

                    xmlSerializer.Serialize(textWriter, pk);
                    textWriter.Close();
                    // Keys are the ids as strings. A duplicate id in idPks makes Add throw after
                    // its file has already been written a second time.
                    dictionaryFileNameTableName.Add(id.ToString(), fileName);
                }

                // An empty idPks yields an empty map.
                result.SetResult(dictionaryFileNameTableName);
            }
            else
            {
                result.SetError(ErrorCode.SYNC_CANCELED);
            }

        }

        /// <summary>
        /// Exports Pk, PKZusatzfelder, Pl, PL_TB and PLAnhang rows for the given Pk ids as
        /// DataTable XML with schema. idPks must be non-empty, and the selected Pks must own at
        /// least one Pl row. Both id lists lose their trailing comma through Substring(0, Length -
        /// 1), which throws on an empty string.
        /// </summary>
        private void WriteTablesToXmlHelper(List<int> idPks, CancellationToken cancelToken, TaskResult<Dictionary<string, string>> result)
        {
            if (tortenixDB == null)
                ReopenTortenixDatabase();

            List<DataTable> dataTableList = new List<DataTable>();
            // Table names come from the sqlite-net mappings, so both the SQL and the file names
            // follow the mapped names.
            string tableName = tortenixDB?.Table<Pk>().Table.TableName;

            string query = "SELECT * FROM " + tableName + " WHERE ID IN(";

            string idString = "";
            foreach (int id in idPks)
            {
                idString = idString + id + ",";
            }
            // Example: idPks [3, 7] builds "3,7," and then "3,7", giving SELECT * FROM Pk WHERE ID
            // IN(3,7).
            idString = idString.Substring(0, idString.Length - 1);

            query = query + idString + ")";

            DataTable dataPK = new DataTable();
            // Each DataTable is filled by its own SqliteDataAdapter, which uses
            // tortenixDBConnectionString rather than the tortenixDB connection.
            SqliteDataAdapter sqlitePK = new SqliteDataAdapter(query, tortenixDBConnectionString);

            sqlitePK.Fill(dataPK);
            dataPK.TableName = tableName;

            dataTableList.Add(dataPK);

            // PKZusatzfelder

            dataPK = new DataTable();
            tableName = tortenixDB?.Table<PKZusatzfelder>().Table.TableName;

            // PKZusatzfelder and Pl are selected by their Pk id columns (IDPK, IDPk). These
            // columns hold local Pk ids once InsertOrUpdateEntries has translated them.
            query = "SELECT * FROM " + tableName + " WHERE IDPK IN(" + idString + ")";

            SqliteDataAdapter sqlitePKZusatzfelder = new SqliteDataAdapter(query, tortenixDBConnectionString);

            sqlitePKZusatzfelder.Fill(dataPK);
            dataPK.TableName = tableName;

            dataTableList.Add(dataPK);

            // PL

            dataPK = new DataTable();
            tableName = tortenixDB?.Table<Pl>().Table.TableName;

            query = "SELECT * FROM " + tableName + " WHERE IDPk IN(" + idString + ")";

            SqliteDataAdapter sqlitePl = new SqliteDataAdapter(query, tortenixDBConnectionString);

            sqlitePl.Fill(dataPK);
            dataPK.TableName = tableName;

            dataTableList.Add(dataPK);

            // The same Pl query runs again through tortenixDB to get typed rows. Their IDs select
            // the PL_TB and PLAnhang rows.
            var plList = tortenixDB?.Query<Pl>(query);

            // PL_TB

            dataPK = new DataTable();
            tableName = tortenixDB?.Table<PL_TB>().Table.TableName;

            query = "SELECT * FROM " + tableName + " WHERE IDPL IN(";

            string plQuery = "";
            foreach (var pl in plList)
            {
                plQuery = plQuery + pl.ID.ToString() + ",";
            }
            plQuery = plQuery.Substring(0, plQuery.Length - 1);
            query = query + plQuery + ")";

            SqliteDataAdapter sqlitePL_TB = new SqliteDataAdapter(query, tortenixDBConnectionString);

            sqlitePL_TB.Fill(dataPK);
            dataPK.TableName = tableName;

            dataTableList.Add(dataPK);

            // PLAnhang

            dataPK = new DataTable();
            tableName = tortenixDB?.Table<PLAnhang>().Table.TableName;

            // PLAnhang reuses the Pl id list built for PL_TB.
            query = "SELECT * FROM " + tableName + " WHERE IDPL IN(" + plQuery + ")";

            SqliteDataAdapter sqlitePLAnhang = new SqliteDataAdapter(query, tortenixDBConnectionString);

            sqlitePLAnhang.Fill(dataPK);
            dataPK.TableName = tableName;

            dataTableList.Add(dataPK);

            // Cancellation is checked only after all five tables have been read, so a cancel skips
            // writing the files but not the queries.
            if (!cancelToken.IsCancellationRequested)
            {
                Dictionary<string, string> dictionaryTableFileName = new Dictionary<string, string>();

                foreach (DataTable dataTable in dataTableList)
                {
                    // Each table goes to a file named after it, such as Pl.xml, and replaces an
                    // earlier export of that table. WriteSchema stores the column definitions in
                    // the same file as the data.
                    string fileName = dataTable.TableName + ".xml";

                    string path = Path.Combine(Mvx.IoCProvider.Resolve<IFileService>().ChechklistZipDirectory, fileName);

                    dataTable.WriteXml(path, XmlWriteMode.WriteSchema);

                    // Only the Pl file is passed to EditBlanksInXml; ToUpper makes the name check
                    // ignore case.
                    if (dataTable.TableName.ToUpper() == "PL")
                    {
                        EditBlanksInXml(path);
                    }

                    // Keys are table names, in the order Pk, PKZusatzfelder, Pl, PL_TB, PLAnhang.
                    dictionaryTableFileName.Add(dataTable.TableName, fileName);
                }

                result.SetResult(dictionaryTableFileName);
            }
            else
            {
                result.SetError(ErrorCode.SYNC_CANCELED);
            }

        }

        /// <summary>
        /// Exports the given Log rows to one XML file in LogsZipDirectory. Unlike WriteLogsToXml,
        /// an empty id list yields an empty map.
        /// </summary>
        private void WriteLogsToXmlHelper(List<int> idLogs, CancellationToken cancelToken, TaskResult<Dictionary<string, string>> result)
        {
            if (tortenixDB == null)
                ReopenTortenixDatabase();

            if (localUsersDB == null)
                ReopenLocalUserDatabase();

            List<DataTable> dataTableList = new List<DataTable>();
            string tableName = tortenixDB?.Table<Log>().Table.TableName;

            string query = "SELECT * FROM " + tableName + " WHERE ID IN(";

            string idString = "";
            foreach (int id in idLogs)
            {
                idString = idString + id + ",";
            }

            // An empty idLogs stops here with an empty map, before Substring would run on an empty
            // string.
            if (string.IsNullOrEmpty(idString))
            {
                result.SetResult(new Dictionary<string, string>());
                return;
            }

            idString = idString.Substring(0, idString.Length - 1);

            query = query + idString + ")";

            DataTable dataLog = new DataTable();
            // Logs are read through localUserDBConnectionString, while the table name comes from
            // the tortenixDB mapping. The table name must therefore match in both databases.
            SqliteDataAdapter sqLiteDataAdapterLogs = new SqliteDataAdapter(query, localUserDBConnectionString);

            sqLiteDataAdapterLogs.Fill(dataLog);
            dataLog.TableName = tableName;

            dataTableList.Add(dataLog);

            // Cancellation is checked after the logs are read and before the file is written.
            if (!cancelToken.IsCancellationRequested)
            {
                Dictionary<string, string> dictionaryTableFileName = new Dictionary<string, string>();

                foreach (DataTable dataTable in dataTableList)
                {
                    string fileName = dataTable.TableName + ".xml";

                    string path = Path.Combine(Mvx.IoCProvider.Resolve<IFileService>().LogsZipDirectory, fileName);

                    dataTable.WriteXml(path, XmlWriteMode.WriteSchema);

                    dictionaryTableFileName.Add(dataTable.TableName, fileName);
                }

                result.SetResult(dictionaryTableFileName);
            }
            else
            {
                result.SetError(ErrorCode.SYNC_CANCELED);
            }
        }

        /// <summary>
        /// Rewrites an exported XML file in place. Beanstandungen, Massnahme and Verantwortlich
        /// elements anywhere below the root whose text is exactly one space get the character
        /// reference &amp;#032; (decimal 32, a space) as content, and the document is saved over
        /// the same path. Empty text or several spaces are left alone.
        /// </summary>
        private void EditBlanksInXml(string path)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(path);
            // PreserveWhitespace is set only after Load, so the load ran with the default; the
            // setting applies to how Save writes the document.
            doc.PreserveWhitespace = true;
            System.Xml.XmlElement root = doc.DocumentElement;


            System.Xml.XmlNodeList xmlNodeListBeanst = root.SelectNodes("descendant::Beanstandungen");
            System.Xml.XmlNodeList xmlNodeListMassnahme = root.SelectNodes("descendant::Massnahme");
            System.Xml.XmlNodeList xmlNodeListVerantwortlich = root.SelectNodes("descendant::Verantwortlich");
            foreach (System.Xml.XmlNode node in xmlNodeListBeanst)
            {
                if (node.InnerText == " ")
                {
                    node.InnerXml = "&#032;";
                }
            }

            foreach (System.Xml.XmlNode node in xmlNodeListMassnahme)
            {
                if (node.InnerText == " ")
                {
                    node.InnerXml = "&#032;";
                }
            }

            foreach (System.Xml.XmlNode node in xmlNodeListVerantwortlich)
            {
                if (node.InnerText == " ")
                {
                    node.InnerXml = "&#032;";
                }
            }

            doc.Save(path);
        }

        /// <summary>
        /// Synchronous log export without cancellation. idLogs must be non-empty, because the
        /// trailing comma is cut with Substring. The file goes to ChechklistZipDirectory, not
        /// LogsZipDirectory, so it lands beside the table exports.
        /// </summary>
        public TaskResult<Dictionary<string, string>> WriteLogsToXml(List<int> idLogs)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                TaskResult<Dictionary<string, string>> result = new TaskResult<Dictionary<string, string>>();

                List<DataTable> dataTableList = new List<DataTable>();
                string tableName = tortenixDB?.Table<Log>().Table.TableName;

                string query = "SELECT * FROM " + tableName + " WHERE ID IN(";

                string idString = "";
                foreach (int id in idLogs)
                {
                    idString = idString + id + ",";
                }
                idString = idString.Substring(0, idString.Length - 1);

                query = query + idString + ")";

                DataTable dataLog = new DataTable();
                SqliteDataAdapter sqLiteDataAdapterLogs = new SqliteDataAdapter(query, localUserDBConnectionString);

                sqLiteDataAdapterLogs.Fill(dataLog);
                dataLog.TableName = tableName;

                dataTableList.Add(dataLog);

                Dictionary<string, string> dictionaryTableFileName = new Dictionary<string, string>();

                foreach (DataTable dataTable in dataTableList)
                {
                    string fileName = dataTable.TableName + ".xml";

                    string path = Path.Combine(Mvx.IoCProvider.Resolve<IFileService>().ChechklistZipDirectory, fileName);

                    dataTable.WriteXml(path, XmlWriteMode.WriteSchema);

                    dictionaryTableFileName.Add(dataTable.TableName, fileName);
                }

                result.SetResult(dictionaryTableFileName);
                return result;
            }
        }

        /// <summary>
        /// Synchronous form of WriteTablesToXmlHelper with the same preconditions: idPks non-empty
        /// and at least one Pl row for them. It does not check for cancellation, and the Pl file is
        /// not passed to EditBlanksInXml.
        /// </summary>
        public TaskResult<Dictionary<string, string>> WriteTablesToXml(List<int> idPks)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                TaskResult<Dictionary<string, string>> result = new TaskResult<Dictionary<string, string>>();

                List<DataTable> dataTableList = new List<DataTable>();
                string tableName = tortenixDB?.Table<Pk>().Table.TableName;

                string query = "SELECT * FROM " + tableName + " WHERE ID IN(";

                string idString = "";
                foreach (int id in idPks)
                {
                    idString = idString + id + ",";
                }
                idString = idString.Substring(0, idString.Length - 1);

                query = query + idString + ")";

                DataTable dataPK = new DataTable();
                SqliteDataAdapter sqlitePK = new SqliteDataAdapter(query, tortenixDBConnectionString);



                sqlitePK.Fill(dataPK);
                dataPK.TableName = tableName;

                dataTableList.Add(dataPK);


                // PKZusatzfelder
                dataPK = new DataTable();
                tableName = tortenixDB?.Table<PKZusatzfelder>().Table.TableName;

                query = "SELECT * FROM " + tableName + " WHERE IDPK IN(" + idString + ")";

                SqliteDataAdapter sqlitePKZusatzfelder = new SqliteDataAdapter(query, tortenixDBConnectionString);

                sqlitePKZusatzfelder.Fill(dataPK);
                dataPK.TableName = tableName;

                dataTableList.Add(dataPK);



                // PL
                dataPK = new DataTable();
                tableName = tortenixDB?.Table<Pl>().Table.TableName;

                query = "SELECT * FROM " + tableName + " WHERE IDPk IN(" + idString + ")";

                SqliteDataAdapter sqlitePlZusatzfelder = new SqliteDataAdapter(query, tortenixDBConnectionString);

                sqlitePlZusatzfelder.Fill(dataPK);
                dataPK.TableName = tableName;

                dataTableList.Add(dataPK);

                // The typed Pl rows supply the ids that select the PL_TB and PLAnhang rows, as in
                // WriteTablesToXmlHelper.
                var plList = tortenixDB?.Query<Pl>(query);


                // PL_TB
                dataPK = new DataTable();
                tableName = tortenixDB?.Table<PL_TB>().Table.TableName;

                query = "SELECT * FROM " + tableName + " WHERE IDPL IN(";

                string plQuery = "";
                foreach (var pl in plList)
                {
                    plQuery = plQuery + pl.ID.ToString() + ",";
                }
                plQuery = plQuery.Substring(0, plQuery.Length - 1);
                query = query + plQuery + ")";

                SqliteDataAdapter sqlitePL_TB = new SqliteDataAdapter(query, tortenixDBConnectionString);

                sqlitePL_TB.Fill(dataPK);
                dataPK.TableName = tableName;

                dataTableList.Add(dataPK);

                // PLAnhang
                dataPK = new DataTable();
                tableName = tortenixDB?.Table<PLAnhang>().Table.TableName;

                query = "SELECT * FROM " + tableName + " WHERE IDPL IN(" + plQuery + ")";

                SqliteDataAdapter sqlitePLAnhang = new SqliteDataAdapter(query, tortenixDBConnectionString);

                sqlitePLAnhang.Fill(dataPK);
                dataPK.TableName = tableName;

                dataTableList.Add(dataPK);


                Dictionary<string, string> dictionaryTableFileName = new Dictionary<string, string>();

                foreach (DataTable dataTable in dataTableList)
                {
                    string fileName = dataTable.TableName + ".xml";

                    string path = Path.Combine(Mvx.IoCProvider.Resolve<IFileService>().ChechklistZipDirectory, fileName);

                    dataTable.WriteXml(path, XmlWriteMode.WriteSchema);

                    // Keys are table names, so the returned map holds the five files in the same
                    // order as the queries above.
                    dictionaryTableFileName.Add(dataTable.TableName, fileName);
                }

                result.SetResult(dictionaryTableFileName);
                return result;
            }
        }
    }
}
