/*
 * Carries the application version string for the info screen.
 */
namespace Tortenix.Core.Models
{
    public class InfoModel
    {
        public string AppVersion { get; set; }
    }
}
