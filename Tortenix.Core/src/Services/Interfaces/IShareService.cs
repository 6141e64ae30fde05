/*
 * Shares a file given by directory and name, with an optional title that has a fixed default.
 */
namespace Tortenix.Core.Services.Interfaces
{
    public interface IShareService
    {
        void Share(string fileDirectory, string filename, string title = "Teilen mit");
    }
}
