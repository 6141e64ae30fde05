// Replacement of the Tortenix server: the inspection report, a plain one-page PDF (Helvetica text) written
// from the stored checklists and the master data that names their stores, questions and fields.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace TortenixServer
{
    internal static class PdfReport
    {
        private const int MaxLines = 62;

        public static List<string> Lines(string dataDir, List<Row> checklists)
        {
            XElement ById(string table, int id) => SyncFiles.Rows(dataDir, table).FirstOrDefault(r => SyncFiles.Int(r, "ID") == id);
            string Text(string table, string key, int id, string column) =>
                SyncFiles.Get(SyncFiles.Rows(dataDir, table).FirstOrDefault(r => SyncFiles.Int(r, key) == id), column);

            var lines = new List<string> { "Prüfbericht", "erstellt am " + DateTime.Now.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture), "" };
            foreach (var pk in checklists)
            {
                var store = ById("Fi", pk.Int("IDFi"));
                var state = SyncFiles.Rows(dataDir, "St").FirstOrDefault(r => SyncFiles.Int(r, "Status") == pk.Int("Status"));
                lines.Add($"Prüfliste {pk.Get("ID")}: {pk.Get("CKBezeichnung")}");
                lines.Add($"Filiale: {SyncFiles.Get(store, "Nummer")} {SyncFiles.Get(store, "Bezeichnung")}, {SyncFiles.Get(store, "Ort")}");
                lines.Add($"Prüfer: {SyncFiles.Get(ById("Rv", pk.Int("IDRv")), "Bezeichnung")}   Prüfdatum: {Date(pk.Get("Pruefdatum"))}   Status: {Text("St_Bez", "IDST", SyncFiles.Int(state, "ID"), "Bezeichnung")}");
                foreach (var pl in pk.List("Pl"))
                {
                    int fr = pl.Int("IDFr");
                    string art = pl.Get("Art");
                    string result = !bool.TryParse(pl.Get("Durchgefuehrt"), out bool done) || !done ? "offen"
                        : art == "K" ? "kommentiert"
                        : art == "B" || art == "E" ? "Bewertung " + pl.Get("Bewertung")
                        : $"Kontrollen {pl.Get("Istkontrolle")} von {pl.Get("Sollkontrollen")}";
                    lines.Add($"  {SyncFiles.Get(ById("Fr", fr), "Nummer")} {Text("Fr_Bez", "IDFr", fr, "Kurztext")}: {result}");
                    if (pl.Get("Beanstandungen") != "")
                        lines.Add("      Feststellung: " + pl.Get("Beanstandungen"));
                    if (pl.Get("Massnahme") != "")
                        lines.Add("      Maßnahme: " + pl.Get("Massnahme"));
                }
                foreach (var field in pk.List("PKZusatzfelder"))
                    lines.Add($"  {Text("Zusatzfelder_Bez", "IDZusatzfelder", field.Int("IDZusatzfelder"), "Bezeichnung")}: " +
                        (field.Get("Anhang") != "" ? "(Unterschrift liegt vor) " : "") + field.Get("Inhalt"));
                lines.Add("");
            }
            var wrapped = lines.SelectMany(Wrap).ToList();
            return wrapped.Count <= MaxLines ? wrapped : wrapped.Take(MaxLines - 1).Append("...").ToList();
        }

        private static string Date(string value) =>
            DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) : value;

        private static IEnumerable<string> Wrap(string line)
        {
            line = line.Replace("\r", "").Replace("\n", " ");
            for (int i = 0; i < line.Length; i += 100)
                yield return line.Substring(i, Math.Min(100, line.Length - i));
            if (line.Length == 0)
                yield return "";
        }

        /// <summary>A PDF 1.4 file: catalog, page tree, one A4 page, the Helvetica font and the text stream, with its xref table.</summary>
        public static void Write(string path, List<string> lines)
        {
            var latin1 = Encoding.Latin1;
            var content = new StringBuilder("BT /F1 10 Tf 12 TL 50 800 Td\n");
            foreach (string line in lines)
                content.Append('(').Append(latin1.GetString(latin1.GetBytes(line)).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
            content.Append("ET");
            string stream = content.ToString();
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                $"<< /Length {latin1.GetByteCount(stream)} >>\nstream\n{stream}\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            File.WriteAllBytes(path, latin1.GetBytes(pdf.ToString()));
        }
    }
}
