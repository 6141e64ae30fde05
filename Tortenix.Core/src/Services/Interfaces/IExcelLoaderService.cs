/*
 * Loads Excel workbooks by path or by stream and returns them as object, so callers must cast the
 * result.
 */
namespace Tortenix.Core.Services.Interfaces
{
    public interface IExcelLoaderService
    {
        object GetDefaultCaptionsExcel();
        object GetXlsFile(string filePath);
        object GetXlsFile(System.IO.Stream stream);
        bool  CheckFileVersion();
    }
}
