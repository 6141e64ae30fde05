/*
 * Holds session values that services can read and set: mask and content language ids, the current
 * local user, two MD ids, the app version, the client name and the current culture key.
 */
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Services.Interfaces
{
    public interface ISessionService
    {
        int IDMaskLanguage { get; set; }
        int IDContentLanguage { get; set; }
        LocalUser CurrentLocalUser { get; set; }
        string GetCurrentCultureKey();

        int MDOeffentlichID { get; set; }
        int  MDUserID { get; set; }

        string AppVersion { get; set; }

        string ClientName { get; set; }
    }
}
