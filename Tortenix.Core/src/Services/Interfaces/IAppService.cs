/*
 * Exposes read-only app identity strings and the AlleKunden dictionary, plus SetKunde and
 * GetKunde; SetKunde takes no argument.
 */
using System.Collections.ObjectModel;

namespace Tortenix.Core.Services.Interfaces
{
    public interface IAppService
    {
        ReadOnlyDictionary<string, string> AlleKunden { get; }
        string AppName { get; }
        string AppCompany { get; }
        string AppIdentifier { get; }
        string AppTitle { get; }
        void SetKunde();
        string GetKunde();
    }
}
