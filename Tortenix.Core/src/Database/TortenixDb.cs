using System;
using System.Collections;
using System.Collections.Generic;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.DBExtensions;
using static Tortenix.Core.Utils.Enums;
using SQLite;
using SQLiteNetExtensions.Extensions;

using Table = Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Database
{
    /// <summary>
    /// Tabellendatenstruktur.
    /// </summary>
    public class Table
    {
        /// <summary>
        /// Tabelleneinträge.
        /// </summary>
        public IList Entries { get; set; }

        /// <summary>
        /// Tabellenbeschreibung.
        /// </summary>
        public TableDesciption Desciption { get; set; }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="entries">Tabelleneinträge.</param>
        /// <param name="tableDescription">Tabellenbeschreibung.</param>
        public Table(IList entries, TableDesciption tableDescription)
        {
            // The list is stored as given, and nothing checks that its entries match
            // Desciption.Type.
            Entries = entries;
            // The description may be null, as the default constructor leaves it.
            Desciption = tableDescription;
        }
        /// <summary>
        /// Default Konstruktor.
        /// </summary>
        public Table()
        {
        }
    }

    /// <summary>
    /// Beschreibungsklasse, um Tabellen zu beschreiben.
    /// </summary>
    public class TableDesciption
    {
        /// <summary>
        /// Name der Tabelle.       
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Der Typ (Klasse) der Tabelle.
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="name">Name der Tabelle.</param>
        /// <param name="type">Der Typ der Tabelle.</param>
        public TableDesciption(string name, Type type)
        {
            // Name and Type are not checked against each other, so the caller keeps them
            // consistent.
            Name = name;
            Type = type;
        }

        /// <summary>
        /// Default Konstruktor.
        /// </summary>
        public TableDesciption()
        {

        }
    }

    /// <summary>
    /// Tabellendatenstruktur, welche ausschließlich die IDs beinhaltet.
    /// </summary>
    public class TableIDs
    {
        /// <summary>
        /// Ids.
        /// </summary>
        public List<long> IDs { get; set; }

        /// <summary>
        /// Tabellenbeschreibung.
        /// </summary>
        public TableDesciption Description { get; set; }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="ids">Ids.</param>
        /// <param name="tableDesc">Tabellenbeschreibung.</param>
        public TableIDs(List<long> ids, TableDesciption tableDesc)
        {
            // IDs are long here, while the shown table classes use int keys.
            IDs = ids;
            // The list and description are kept by reference. Later changes to either are seen
            // through this object.
            Description = tableDesc;
        }

        /// <summary>
        /// Default Konstruktor.
        /// </summary>
        public TableIDs()
        {

        }
    }
}
