// Replacement of Mono.Data.Sqlite.SqliteDataAdapter over Microsoft.Data.Sqlite: runs its query on
// its own connection and fills a DataTable (DBManager's XML export).
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
    public sealed class SqliteDataAdapter : DbDataAdapter
    {
        private readonly string commandText;
        private readonly string connectionString;

        public SqliteDataAdapter(string commandText, string connectionString)
        {
            this.commandText = commandText;
            // No pool: each Fill opens the file anew, as the database files are deleted and made again.
            this.connectionString = new SqliteConnectionStringBuilder(connectionString) { Pooling = false }.ToString();
        }

        protected override int Fill(DataTable[] dataTables, int startRecord, int maxRecords, IDbCommand command, CommandBehavior behavior)
        {
            using (var connection = new SqliteConnection(connectionString))
            using (var query = new SqliteCommand(commandText, connection))
            {
                connection.Open();
                using (var reader = query.ExecuteReader())
                {
                    int before = dataTables[0].Rows.Count;
                    dataTables[0].Load(reader);
                    return dataTables[0].Rows.Count - before;
                }
            }
        }
    }
}
