/*
 * Supplies a sqlite-net SQLiteConnection for a given database file path.
 */
using SQLite;

namespace Tortenix.Core.Services.Interfaces
{
    public interface ISQLiteService
    {
        SQLiteConnection GetConnection(string dbPath);
    }
}
