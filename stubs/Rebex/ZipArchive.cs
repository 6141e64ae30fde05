// Replacement of Rebex.IO.Compression.ZipArchive over System.IO.Compression: a zip file on disk;
// added files are kept until Save writes them, Close drops what is not saved.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Rebex.IO.Compression
{
    /// <summary>
    /// Not IDisposable here, unlike Rebex's ZipArchive, so it can't sit in a using block; nothing
    /// stays open between calls, as the zip file is opened and closed within each call that reads
    /// or writes it.
    /// </summary>
    public class ZipArchive
    {
        private readonly string path;
        private readonly List<KeyValuePair<string, byte[]>> added = new List<KeyValuePair<string, byte[]>>();

        public ZipArchive(string path) : this(path, ArchiveOpenMode.OpenOrCreate)
        {
        }

        public ZipArchive(string path, ArchiveOpenMode mode)
        {
            this.path = path;
            if (mode == ArchiveOpenMode.Create || !File.Exists(path))
            {
                using (var stream = File.Create(path))
                using (new System.IO.Compression.ZipArchive(stream, ZipArchiveMode.Create))
                {
                }
            }
        }

        public List<ZipItem> Items
        {
            get
            {
                using (var zip = ZipFile.OpenRead(path))
                {
                    return zip.Entries.Select(e => new ZipItem(e.FullName)).ToList();
                }
            }
        }

        public void AddFile(string sourcePath)
        {
            added.Add(new KeyValuePair<string, byte[]>(Path.GetFileName(sourcePath), File.ReadAllBytes(sourcePath)));
        }

        public void AddFile(Stream source, string pathInArchive)
        {
            var buffer = new MemoryStream();
            source.CopyTo(buffer);
            added.Add(new KeyValuePair<string, byte[]>(pathInArchive, buffer.ToArray()));
        }

        public void Save()
        {
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Update))
            {
                foreach (var item in added)
                {
                    zip.GetEntry(item.Key)?.Delete();
                    using (var entry = zip.CreateEntry(item.Key).Open())
                    {
                        entry.Write(item.Value, 0, item.Value.Length);
                    }
                }
            }
            added.Clear();
        }

        public void Close()
        {
            added.Clear();
        }

        public void ExtractAll(string directory)
        {
            ZipFile.ExtractToDirectory(path, directory, true);
        }
    }
}
