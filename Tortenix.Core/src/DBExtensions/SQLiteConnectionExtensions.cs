/*
 * Inserts a sequence of objects of possibly mixed row types with INSERT OR REPLACE, resolving each
 * object's table from its runtime type, and returns the summed row counts reported by Insert.
 */
using System.Collections;
using SQLite;

namespace Tortenix.Core.DBExtensions
{
    public static class SQLiteConnectionExtensions
    {
        public static int InsertOrReplaceAll(this SQLiteConnection connection, IEnumerable objects, bool runInTransaction = true)
        {
            int count = 0;
            // A null sequence yields 0 without touching the database.
            if (objects == null)
                return count;

            if (runInTransaction)
            {
                connection.RunInTransaction(() =>
                {
                    foreach (object obj in objects)
                    {
                        count += connection.Insert(obj, "OR REPLACE", Orm.GetType(obj));
                    }
                });
            }
            else
            {
                foreach (object obj in objects)
                {
                    count += connection.Insert(obj, "OR REPLACE", Orm.GetType(obj));
                }
            }

            return count;
        }
    }
}
