// Replacement of SQLiteNetExtensions.Attributes: the relationship attributes the tables carry.
// Navigation properties derive from sqlite-net's Ignore (not mapped as columns); a foreign key
// derives from Indexed, so its column keeps an index. Nothing reads the relations back.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        All = 1
    }

    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
        }
    }

    public class ManyToOneAttribute : IgnoreAttribute
    {
    }

    public class OneToManyAttribute : IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }
}
