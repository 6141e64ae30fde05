// Replacement of Rebex.IO.Compression.ArchiveOpenMode: the modes FileService and SyncManagerService pass.
namespace Rebex.IO.Compression
{
    public enum ArchiveOpenMode
    {
        Create,
        OpenOrCreate
    }
}
