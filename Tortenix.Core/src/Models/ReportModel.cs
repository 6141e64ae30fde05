/*
 * Carries the URL of the report to show.
 */
namespace Tortenix.Core.Models
{
    public class ReportModel
    {
        public string ReportUrl { get; set; }
    }
}
