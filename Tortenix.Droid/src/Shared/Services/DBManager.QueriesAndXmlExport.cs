/*
 * Runs ad-hoc reads against the sqlite-net connection `tortenixDB` and exports checklist and log
 * rows to XML files for zipping. Every public method takes `locker` and reopens the connection if
 * it is null. The table export loads Pk rows by ID, PKZusatzfelder and Pl rows by Pk ID, and then
 * PL_TB and PLAnhang rows by the IDs of those Pl rows. Each table is filled through a
 * Mono.Data.Sqlite adapter and written with DataTable.WriteXml. The newer path instead serializes
 * each Pk object with XmlSerializer into its own file. Each export returns a dictionary that maps
 * a key (a table name or a Pk ID) to the file name it created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using MvvmCross;
using Mono.Data.Sqlite;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Database;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Enums;
using Tortenix.Core.Utils.Settings;
using SQLite;
using Trace = Tortenix.Core.Utils.Trace;

namespace Tortenix.Shared.Services
{
    /// <summary>
    /// Die eigentliche Kapselung der Datenbank
    /// </summary>
    public sealed partial class DBManager : IDatabaseService
    {
        /// <summary>
        /// Reports whether any other Pl row of the same Fr has entered data, inside a Pk that
        /// belongs to Fi and has status 10 or more, or -20.
        /// </summary>
        public bool HasHistory(int idFi, int idFr, int idPl)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                // The four `?` placeholders bind in order to idFi, idFr, idPl and
                // Constants.DefaultDate, so the argument order must follow the SQL. `NOT LIKE ''`
                // without wildcards matches any non-empty text, while NULL columns never match. If
                // reopening leaves the connection null, `?.` gives null and the method returns
                // false.
                return tortenixDB
                    ?.Query<Pl>(
                        "SELECT * FROM Pl INNER JOIN Pk ON Pl.IDPk=Pk.ID AND Pk.IDFi=? AND (Pk.Status >= 10 OR Pk.Status=-20) WHERE (Pl.IDFr=? AND Pl.ID!=?) AND (Pl.Durchgefuehrt!=0 OR Pl.Art ='K' OR Pl.Beanstandungen NOT LIKE '' OR Pl.Massnahme NOT LIKE '' OR Pl.Termin>? OR Pl.Verantwortlich not LIKE '') LIMIT 1",
                        idFi, idFr, idPl, Constants.DefaultDate
                    ).FirstOrDefault() != null;
            }
        }

        /// <summary>
        /// Runs `query` through the sqlite-net table mapping whose name matches `tableName`. The
        /// upper-case names "PK" and "PL" are first turned into the mapped names "Pk" and "Pl".
        /// </summary>
        public TaskResult<bool> ExecuteTortenixDBQueryByMapping(string tableName, string query)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                if (tableName.Equals("PK"))
                    tableName = "Pk";
                else if (tableName.Equals("PL"))
                    tableName = "Pl";

                var table = tortenixDB?.TableMappings.FirstOrDefault(e => e.TableName.Equals(tableName));

                if (table != null)
                {
                    // The returned rows are not used. Success only means a mapping was found and
                    // the query did not throw.
                    var x = tortenixDB?.Query(table, query);
                    // `taskResult` is a field, not a local, so every call returns and changes the
                    // same instance. Its state reflects only the latest call.
                    taskResult.SetResult(true, true);
                }
                else
                    taskResult.SetError(ErrorCode.DatabaseError, "Tabellenmapping nicht gefunden", "");

                return taskResult;
            }
        }

        /// <summary>
        /// `tableName` plays no part in the query: sqlite-net maps the rows onto T by column name.
        /// If the connection stays null, the result is a null list still marked as successful.
        /// </summary>
        public TaskResult<List<T>> ExecuteTortenixDbQuery<T>(string tableName, string query) where T : new()
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                var result = new TaskResult<List<T>>();

                var newRisk = tortenixDB?.Query<T>(query);
                result.SetResult(newRisk, true);

                return result;
            }
        }

        /// <summary>
        /// Runs the export on the thread pool while holding `locker`. `newSenden` picks one
        /// XmlSerializer file per Pk over one DataTable file per table. A token that is already
        /// cancelled stops Task.Run from starting the work at all.
        /// </summary>
        public Task<TaskResult<Dictionary<string, string>>> WriteTablesToXmlAsync(List<int> idPks, bool newSenden, CancellationToken cancelToken)
        {
            return Task.Run(() =>
            {
                lock (locker)
                {
                    var result = new TaskResult<Dictionary<string, string>>();
                    if (newSenden)
                        WriteTablesToXmlHelperNew(idPks, cancelToken, result);
                    else
                        WriteTablesToXmlHelper(idPks, cancelToken, result);
                    return result;
                }
            }, cancelToken);
        }

        /// <summary>
        /// Runs the log export on the thread pool under `locker`. The reading and writing happen in
        /// WriteLogsToXmlHelper.
        /// </summary>
        public Task<TaskResult<Dictionary<string, string>>> WriteLogsToXmlAsync(List<int> idLogs, CancellationToken cancelToken)
        {
            return Task.Run(() =>
            {
                lock (locker)
                {
                    var result = new TaskResult<Dictionary<string, string>>();
                    WriteLogsToXmlHelper(idLogs, cancelToken, result);

                    return result;
                }
            }, cancelToken);
        }

        /// <summary>
        /// Cancellation is checked once, before the loop. After that, every ID in idPks gets a
        /// file, even if the token is cancelled later.
        /// </summary>
        private void WriteTablesToXmlHelperNew(List<int> idPks, CancellationToken cancelToken, TaskResult<Dictionary<string, string>> result)
        {
            if (tortenixDB == null)
                ReopenTortenixDatabase();

            var dataTables = new List<Pk>();
            if (!cancelToken.IsCancellationRequested)
            {
                var tablesWithFile = new Dictionary<string, string>();

                var serialize = new XmlSerializer(typeof(Pk));

                foreach (int idPk in idPks)
                {
                    Pk pk = GetPkByIdForXml(idPk);
                    // A Pk with no ClGuid gets a new one that is saved through UpdateEntry before
                    // serializing, so the exported file and the database carry the same GUID.
                    if (pk.ClGuid == Guid.Empty)
                    {
                        pk.ClGuid = Guid.NewGuid();
                        UpdateEntry(pk);
                    }
                    // For idPk 42 this gives "42Checkliste.xml", stored under the key "42". A
                    // repeated ID overwrites that file, and Dictionary.Add then throws
                    // ArgumentException.
                    string fileName = idPk + "Checkliste.xml";
                    string pathString = Path.Combine(Mvx.IoCProvider.Resolve<IFileService>().ChechklistZipDirectory,
                        fileName);
                    //Das Verzeichnis neu laden um die aktuellen Daten zu erhalten (Lifecycle-Task kann den Ordner während der Erstellung antasten, anhängen, löschen
                    TextWriter writer = new StreamWriter(pathString);
                    serialize.Serialize(writer, pk);
                    writer.Close();

                    tablesWithFile.Add(idPk.ToString(), fileName);
                }

                result.SetResult(tablesWithFile, true);
                return;
            }

            result.SetError(ErrorCode.Cancelled);
        }

        /// <summary>
        /// Loads five related tables into DataTables and writes each one to "&lt;TableName&gt;.xml"
        /// in the checklist zip directory. Pl.xml gets a further pass through EditBlanksInXml.
        /// Cancellation is checked only after all tables are loaded.
        /// </summary>
        private void WriteTablesToXmlHelper(List<int> idPks, CancellationToken cancelToken, TaskResult<Dictionary<string, string>> result)
        {
            if (tortenixDB == null)
                ReopenTortenixDatabase();

            var dataTables = new List<DataTable>();

            #region Load Checklistenrelevante Daten

            #region Pk

            //Vorbereitung
            var table = tortenixDB?.Table<Pk>().Table.TableName;
            // Table names come from the sqlite-net mappings, so each query and output file uses
            // the mapped name.
            string query = "SELECT * FROM " + table + " WHERE ID IN(";
            string idPksString = "";
            foreach (int pk in idPks)
            {
                idPksString += pk + ",";
            }

            // Removes the trailing comma: idPks [3, 7] builds "3,7," and then the query "... WHERE
            // ID IN(3,7)". An empty idPks makes Substring throw ArgumentOutOfRangeException, so at
            // least one ID is required.
            idPksString = idPksString.Substring(0, idPksString.Length - 1);
            query += idPksString + ")";

            DataTable tab = new DataTable();
            // The DataTable export goes through a separate Mono.Data.Sqlite adapter opened from
            // tortenixDBConnectionString, not through the sqlite-net connection. ReopenTortenixDatabase
            // must therefore have set that string.
            var dataAdapter = new SqliteDataAdapter(query, tortenixDBConnectionString);

            var ci = DateTimeFormatInfo.CurrentInfo;
            dataAdapter.Fill(tab);
            tab.TableName = table;
            dataTables.Add(tab);

            #endregion

            #region Pkzusatzfelder

            tab = new DataTable();
            table = tortenixDB?.Table<PKZusatzfelder>().Table.TableName;
            // PKZusatzfelder and Pl reuse the same Pk ID list, so every table in the export refers
            // to the same set of Pk rows.
            query = "SELECT * FROM " + table + " WHERE IDPK IN(" + idPksString + ")";
            dataAdapter = new SqliteDataAdapter(query, tortenixDBConnectionString);
            dataAdapter.Fill(tab);
            tab.TableName = table;
            dataTables.Add(tab);

            #endregion

            #region Pl

            tab = new DataTable();
            table = tortenixDB?.Table<Pl>().Table.TableName;
            query = "SELECT * FROM " + table + " WHERE IDPk IN(" + idPksString + ")";
            dataAdapter = new SqliteDataAdapter(query, tortenixDBConnectionString);
            dataAdapter.Fill(tab);
            tab.TableName = table;
            dataTables.Add(tab);

            // The Pl query is run again through sqlite-net to get typed Pl objects, whose IDs
            // select the PL_TB and PLAnhang rows.
            var foo = tortenixDB?.Query<Pl>(query);

            #endregion

            #region Pl_Tb

            //Vorbereitung basierend auf gefilterter Pl-Tabelle
            tab = new DataTable();
            table = tortenixDB?.Table<PL_TB>().Table.TableName;
            query = "SELECT * FROM " + table + " WHERE IDPL IN(";
            string idPlsString = "";
            foreach (Pl pl in foo)
            {
                idPlsString += pl.ID + ",";
            }

            // If the chosen Pk rows have no Pl rows, idPlsString is empty and this Substring
            // throws. PLAnhang then reuses the same Pl ID list.
            idPlsString = idPlsString.Substring(0, idPlsString.Length - 1);
            query += idPlsString + ")";

            dataAdapter = new SqliteDataAdapter(query, tortenixDBConnectionString);
            dataAdapter.Fill(tab);
            tab.TableName = table;
            dataTables.Add(tab);

            #endregion

            #region Planhang

            tab = new DataTable();
            table = tortenixDB?.Table<PLAnhang>().Table.TableName;
            query = "SELECT * FROM " + table + " WHERE IDPL IN(" + idPlsString + ")";
            dataAdapter = new SqliteDataAdapter(query, tortenixDBConnectionString);
            dataAdapter.Fill(tab);
            tab.TableName = table;
            dataTables.Add(tab);

            #endregion

            #endregion

            if (!cancelToken.IsCancellationRequested)
            {
                var tablesWithFile = new Dictionary<string, string>();

                foreach (var dataTable in dataTables)
                {
                    var fileName = dataTable.TableName + ".xml";
                    var pathString = Path.Combine(Mvx.IoCProvider.Resolve<IFileService>().ChechklistZipDirectory,
                        fileName);
                    //Das Verzeichnis neu laden um die aktuellen Daten zu erhalten (Lifecycle-Task kann den Ordner während der Erstellung antasten, anhängen, löschen
                    dataTable.WriteXml(pathString);

                    // The name check ignores case, so only the Pl table file is post-processed.
                    if (dataTable.TableName.ToUpper() == "PL")
                        EditBlanksInXml(pathString);

                    tablesWithFile.Add(dataTable.TableName, fileName);
                }

                result.SetResult(tablesWithFile, true);
                return;
            }

            result.SetError(ErrorCode.Cancelled);
        }

        /// <summary>
        /// Handles an empty idLogs without error by returning a successful empty dictionary before
        /// any query runs. The local user database is reopened as well, because the log rows are
        /// read from it.
        /// </summary>
        private void WriteLogsToXmlHelper(List<int> idLogs, CancellationToken cancelToken, TaskResult<Dictionary<string, string>> result)
        {
            if (tortenixDB == null)
                ReopenTortenixDatabase();

            if (localUsersDB == null)
                ReopenLocalUserDatabase();

            var dataTables = new List<DataTable>();

            #region Load Logrelevante Daten

            #region Log

            //Vorbereitung
            var table = tortenixDB?.Table<Log>().Table.TableName;
            string query = "SELECT * FROM " + table + " WHERE ID IN(";
            string idsString = "";
            foreach (int id in idLogs)
            {
                idsString += id + ",";
            }

            if (string.IsNullOrEmpty(idsString))
            {
                result.SetResult(new Dictionary<string, string>(), true);
                return;
            }

            idsString = idsString.Substring(0, idsString.Length - 1);
            query += idsString + ")";

            DataTable tab = new DataTable();
            var dataAdapter = new SqliteDataAdapter(query, localUserDBConnectionString);

            dataAdapter.Fill(tab);
            tab.TableName = table;
            dataTables.Add(tab);

            #endregion

            #endregion

            if (!cancelToken.IsCancellationRequested)
            {
                //Dictionary mit Table.Name und angelegtem Dateinamen
                var tablesWithFile = new Dictionary<string, string>();

                foreach (var dataTable in dataTables)
                {
                    var fileName = dataTable.TableName + ".xml";
                    // Log files go to LogsZipDirectory rather than the checklist zip directory.
                    var pathString = Path.Combine(Mvx.IoCProvider.Resolve<IFileService>().LogsZipDirectory, fileName);
                    //Das Verzeichnis neu laden um die aktuellen Daten zu erhalten (Lifecycle-Task kann den Ordner während der Erstellung antasten, anhängen, löschen
                    dataTable.WriteXml(pathString);

                    tablesWithFile.Add(dataTable.TableName, fileName);
                }

                result.SetResult(tablesWithFile, true);
                return;
            }

            result.SetError(ErrorCode.Cancelled);
        }

        /// <summary>
        /// Rewrites a saved DataTable XML file in place. It finds every Beanstandungen, Massnahme
        /// and Verantwortlich element at any depth whose text is exactly one space. It then
        /// replaces that content with the character reference &amp;#032;, which is a space.
        /// </summary>
        private void EditBlanksInXml(string path)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver stops the document from fetching external DTDs or entities while it
            // loads.
            doc.XmlResolver = null;
            doc.Load(path);
            // Set after Load, so it affects how the document is written by Save, not how it was
            // parsed.
            doc.PreserveWhitespace = true;

            XmlNode root = doc.DocumentElement;
            XmlNodeList nodeList1 = root.SelectNodes("descendant::Beanstandungen");
            XmlNodeList nodeList2 = root.SelectNodes("descendant::Massnahme");
            XmlNodeList nodeList3 = root.SelectNodes("descendant::Verantwortlich");
            foreach (XmlNode node in nodeList1)
            {
                if (node.InnerText == " ")
                    node.InnerXml = "&#032;";
            }

            foreach (XmlNode node in nodeList2)
            {
                if (node.InnerText == " ")
                    node.InnerXml = "&#032;";
            }
            foreach (XmlNode node in nodeList3)
            {
                if (node.InnerText == " ")
                    node.InnerXml = "&#032;";
            }
            doc.Save(path);
        }

        /// <summary>
        /// Runs under `locker` like the other exports. It builds a Log ID list with the same
        /// trailing-comma trimming, so an empty idLogs throws in Substring. It returns one
        /// dictionary entry for each table in `dataTables`.
        /// </summary>
        public TaskResult<Dictionary<string, string>> WriteLogsToXml(List<int> idLogs)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                var result = new TaskResult<Dictionary<string, string>>();
                var dataTables = new List<DataTable>();

                //Log
                var table = tortenixDB?.Table<Log>().Table.TableName;
                string query = "SELECT * FROM " + table + " WHERE ID IN(";
                string idLogsString = "";
                foreach (int idLog in idLogs)
                {
                    idLogsString += idLog + ",";
                }

                idLogsString = idLogsString.Substring(0, idLogsString.Length - 1);
                query += idLogsString + ")";
                var tablesWithFile = new Dictionary<string, string>();
                foreach (var dataTable in dataTables)
                {
                    var fileName = dataTable.TableName + ".xml";
                    var pathString = Path.Combine(Mvx.IoCProvider.Resolve<IFileService>().ChechklistZipDirectory,
                        fileName);
                    dataTable.WriteXml(pathString);
                    tablesWithFile.Add(dataTable.TableName, fileName);
                }

                result.SetResult(tablesWithFile, true);
                return result;
            }
        }

        /// <summary>
        /// Does the same loading and writing as WriteTablesToXmlHelper, but synchronously under the
        /// caller's thread and lock. It has no cancellation check and no EditBlanksInXml pass on
        /// Pl.xml. The same preconditions apply: idPks must not be empty, and the chosen Pk rows
        /// must have at least one Pl row.
        /// </summary>
        public TaskResult<Dictionary<string, string>> WriteTablesToXml(List<int> idPks)
        {
            lock (locker)
            {
                if (tortenixDB == null)
                    ReopenTortenixDatabase();

                var result = new TaskResult<Dictionary<string, string>>();
                var dataTables = new List<DataTable>();

                //Pk
                var table = tortenixDB?.Table<Pk>().Table.TableName;
                string query = "SELECT * FROM " + table + " WHERE ID IN(";
                string idPksString = "";
                foreach (int pk in idPks)
                {
                    idPksString += pk + ",";
                }

                idPksString = idPksString.Substring(0, idPksString.Length - 1);
                query += idPksString + ")";

                DataTable tab = new DataTable();
                var dataAdapter = new SqliteDataAdapter(query, tortenixDBConnectionString);


                var ci = DateTimeFormatInfo.CurrentInfo;
                dataAdapter.Fill(tab);
                tab.TableName = table;
                dataTables.Add(tab);

                tab = new DataTable();
                table = tortenixDB?.Table<PKZusatzfelder>().Table.TableName;
                query = "SELECT * FROM " + table + " WHERE IDPK IN(" + idPksString + ")";
                dataAdapter = new SqliteDataAdapter(query, tortenixDBConnectionString);
                dataAdapter.Fill(tab);
                tab.TableName = table;
                dataTables.Add(tab);

                tab = new DataTable();
                table = tortenixDB?.Table<Pl>().Table.TableName;
                query = "SELECT * FROM " + table + " WHERE IDPk IN(" + idPksString + ")";
                dataAdapter = new SqliteDataAdapter(query, tortenixDBConnectionString);
                dataAdapter.Fill(tab);
                tab.TableName = table;
                dataTables.Add(tab);

                // Pl IDs come from sqlite-net objects and select the PL_TB and PLAnhang rows
                // below.
                var foo = tortenixDB?.Query<Pl>(query);
                tab = new DataTable();
                table = tortenixDB?.Table<PL_TB>().Table.TableName;
                query = "SELECT * FROM " + table + " WHERE IDPL IN(";
                string idPlsString = "";
                foreach (Pl pl in foo)
                {
                    idPlsString += pl.ID + ",";
                }

                idPlsString = idPlsString.Substring(0, idPlsString.Length - 1);
                query += idPlsString + ")";

                dataAdapter = new SqliteDataAdapter(query, tortenixDBConnectionString);
                dataAdapter.Fill(tab);
                tab.TableName = table;
                dataTables.Add(tab);

                tab = new DataTable();
                table = tortenixDB?.Table<PLAnhang>().Table.TableName;
                query = "SELECT * FROM " + table + " WHERE IDPL IN(" + idPlsString + ")";
                dataAdapter = new SqliteDataAdapter(query, tortenixDBConnectionString);
                dataAdapter.Fill(tab);
                tab.TableName = table;
                dataTables.Add(tab);

                var tablesWithFile = new Dictionary<string, string>();
                // A table name seen twice would throw on Add. Each of the five tables here has its
                // own mapped name.
                foreach (var dataTable in dataTables)
                {
                    var fileName = dataTable.TableName + ".xml";
                    var pathString = Path.Combine(Mvx.IoCProvider.Resolve<IFileService>().ChechklistZipDirectory,
                        fileName);
                    dataTable.WriteXml(pathString);
                    tablesWithFile.Add(dataTable.TableName, fileName);
                }

                result.SetResult(tablesWithFile, true);
                return result;
            }
        }
    }
}
