namespace Tortenix.Core
{
    /// <summary>
    /// Holds both where a report PDF can be previewed online and where it is kept on the device.
    /// </summary>
    public class ReportUrlData
    {
        // PDF Preview Download URL
        public string PDFWebUrl { get; set; }
        // PDF Download local Path
        public string PDFLocalPath { get; set; }
    }
}
