// Replacement of SQLiteNetExtensions.Extensions: the namespace only, as the Core names it in
// using lines but calls none of its methods.
namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
    }
}
