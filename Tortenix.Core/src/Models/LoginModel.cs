/*
 * Carries the application version and title that the login screen shows.
 */
namespace Tortenix.Core.Models
{
    public class LoginModel
    {
        public string AppVersion { get; set; }
        public string AppTitle { get; set; }
    }
}
