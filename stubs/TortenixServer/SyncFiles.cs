// Replacement of the Tortenix server: the tables it holds as DataSet XML, the rows of the checklists it
// stores, and the zips of the sync phases (art 1 id lists, art 2 master data, art 4 checklists).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace TortenixServer
{
    /// <summary>A stored row: its columns, and the row lists nested in it (Pk: Pl, PKZusatzfelder; Pl: PL_TB, PLAnhang).</summary>
    public sealed class Row
    {
        private static readonly string[] Lists = { "Pl", "PKZusatzfelder", "PL_TB", "PLAnhang" };

        public Dictionary<string, string> F { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, List<Row>> Sub { get; set; } = new Dictionary<string, List<Row>>();

        /// <summary>Reads a row as the app's XmlSerializer writes it; nested objects other than the row lists are left out.</summary>
        public static Row Parse(XElement element)
        {
            var row = new Row();
            foreach (var child in element.Elements())
            {
                string name = child.Name.LocalName;
                if (Lists.Contains(name))
                    row.Sub[name] = child.Elements().Select(Parse).ToList();
                else if (!child.HasElements)
                    row.F[name] = child.Value;
            }
            return row;
        }

        public string Get(string name) => F.FirstOrDefault(kv => string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)).Value ?? "";

        public int Int(string name) => int.TryParse(Get(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : 0;

        public void Set(string name, object value)
        {
            string key = F.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase)) ?? name;
            F[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public List<Row> List(string name) => Sub.TryGetValue(name, out var list) ? list : new List<Row>();

        public XElement ToXml(string table) => new XElement(table, F.Select(kv => new XElement(kv.Key, kv.Value)));
    }

    internal static class SyncFiles
    {
        // XML file names of art 2 that differ from the table names the app's art-1 files and types use.
        private static readonly Dictionary<string, string> TableNames = new Dictionary<string, string>
        {
            { "Tb_Bez", "TB_Bez" }, { "Bk_Bez", "BK_Bez" }, { "Vl_Bez", "VL_Bez" },
            { "Bl_Bez", "BL_Bez" }, { "Pt_Bez", "PT_Bez" }, { "St_Bez", "ST_Bez" }
        };

        public static string TableName(string xmlName) => TableNames.TryGetValue(xmlName, out string t) ? t : xmlName;

        public static IEnumerable<string> Tables(string dataDir) =>
            Directory.GetFiles(dataDir, "*.xml").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.Ordinal);

        public static List<XElement> Rows(string dataDir, string table)
        {
            string path = Path.Combine(dataDir, table + ".xml");
            if (!File.Exists(path))
                return new List<XElement>();
            return XDocument.Load(path).Root.Elements().Where(e => e.HasElements && e.Name.LocalName != "schema").ToList();
        }

        public static string Get(XElement row, string column) =>
            row?.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, column, StringComparison.OrdinalIgnoreCase))?.Value ?? "";

        public static int Int(XElement row, string column) =>
            int.TryParse(Get(row, column), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : 0;

        /// <summary>One table as DataTable.WriteXml(WriteSchema) lays it out: a schema naming the main table, then the rows.</summary>
        public static XDocument DataSet(string table, IEnumerable<XElement> rows)
        {
            XNamespace xs = "http://www.w3.org/2001/XMLSchema";
            XNamespace msdata = "urn:schemas-microsoft-com:xml-msdata";
            var schema = new XElement(xs + "schema", new XAttribute("id", "NewDataSet"),
                new XAttribute(XNamespace.Xmlns + "xs", xs), new XAttribute(XNamespace.Xmlns + "msdata", msdata),
                new XElement(xs + "element", new XAttribute("name", "NewDataSet"), new XAttribute(msdata + "IsDataSet", "true"),
                    new XAttribute(msdata + "MainDataTable", table), new XAttribute(msdata + "UseCurrentLocale", "true")));
            return new XDocument(new XDeclaration("1.0", "utf-8", "yes"),
                new XElement("NewDataSet", schema, rows.Select(r => new XElement(table, r.Elements()))));
        }

        /// <summary>Art 1: per table the ids the app may keep (CKZusatzfelder: IDCK and IDZusatzfelder joined), Pk: the server ids held.</summary>
        public static Dictionary<string, XDocument> IdLists(string dataDir, IEnumerable<int> checklistIds)
        {
            var files = new Dictionary<string, XDocument>();
            foreach (string xmlName in Tables(dataDir))
            {
                string table = TableName(xmlName);
                var ids = Rows(dataDir, xmlName)
                    .Select(r => table == "CKZusatzfelder" ? Get(r, "IDCK") + Get(r, "IDZusatzfelder") : Get(r, "ID"))
                    .Where(id => id != "");
                files[table + ".xml"] = IdList(table, ids);
            }
            files["Pk.xml"] = IdList("Pk", checklistIds.Select(id => id.ToString(CultureInfo.InvariantCulture)));
            return files;
        }

        private static XDocument IdList(string table, IEnumerable<string> ids) =>
            DataSet(table, ids.Select(id => new XElement(table, new XElement("ID", id))));

        /// <summary>Art 2: every table of the data folder; patch may change a row of a table before it is sent.</summary>
        public static Dictionary<string, XDocument> MasterData(string dataDir, Action<string, XElement> patch)
        {
            var files = new Dictionary<string, XDocument>();
            foreach (string xmlName in Tables(dataDir))
            {
                var rows = Rows(dataDir, xmlName);
                rows.ForEach(r => patch(xmlName, r));
                files[xmlName + ".xml"] = DataSet(TableName(xmlName), rows);
            }
            return files;
        }

        /// <summary>Art 4: the checklists with their rows, ids as the server gave them, Pk.Status as given.</summary>
        public static Dictionary<string, XDocument> Checklists(IEnumerable<(Row Pk, int Status)> checklists)
        {
            var tables = new[] { "Pk", "Pl", "PKZusatzfelder", "PL_TB", "PLAnhang" }.ToDictionary(t => t, t => new List<XElement>());
            foreach (var (pk, status) in checklists)
            {
                var header = pk.ToXml("Pk");
                header.SetElementValue("Status", status);
                tables["Pk"].Add(header);
                tables["PKZusatzfelder"].AddRange(pk.List("PKZusatzfelder").Select(r => r.ToXml("PKZusatzfelder")));
                foreach (var pl in pk.List("Pl"))
                {
                    tables["Pl"].Add(pl.ToXml("Pl"));
                    tables["PL_TB"].AddRange(pl.List("PL_TB").Select(r => r.ToXml("PL_TB")));
                    tables["PLAnhang"].AddRange(pl.List("PLAnhang").Select(r => r.ToXml("PLAnhang")));
                }
            }
            return tables.Where(t => t.Value.Count > 0).ToDictionary(t => t.Key + ".xml", t => DataSet(t.Key, t.Value));
        }

        /// <summary>The XML files at the zip's root; a phase with nothing to send gets only a readme.</summary>
        public static byte[] Zip(Dictionary<string, XDocument> files)
        {
            using (var ms = new MemoryStream())
            {
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    if (files.Count == 0)
                        using (var writer = new StreamWriter(zip.CreateEntry("readme.txt").Open()))
                            writer.Write("Keine Daten.");
                    foreach (var file in files)
                        using (var stream = zip.CreateEntry(file.Key).Open())
                            file.Value.Save(stream);
                }
                return ms.ToArray();
            }
        }

        /// <summary>The XML documents of a zip the app sent (entry name, document); a missing or broken zip gives none.</summary>
        public static List<(string Name, XDocument Doc)> Unzip(byte[] bytes)
        {
            var docs = new List<(string, XDocument)>();
            if (bytes == null || bytes.Length == 0)
                return docs;
            using (var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
                foreach (var entry in zip.Entries.Where(e => e.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)))
                    using (var stream = entry.Open())
                        docs.Add((entry.Name, XDocument.Load(stream)));
            return docs;
        }
    }
}
