/*
 * Opens SQLite connections to a given database file.
 */
using Tortenix.Core.Services.Interfaces;
using SQLite;

namespace Tortenix.Droid.Services
{
    public class SQLiteService : ISQLiteService
    {
        public SQLiteService()
        {
        }

        public SQLiteConnection GetConnection(string databasePath)
        {
            // Each call opens a new connection, and DateTime values are stored as integer ticks.
            return new SQLiteConnection(databasePath, storeDateTimeAsTicks:true);
        }
    }
}
