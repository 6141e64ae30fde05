// Replacement of Rebex.IO.Compression.ZipItem: an entry of a ZipArchive, by its path in the archive.
namespace Rebex.IO.Compression
{
    public class ZipItem
    {
        internal ZipItem(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
