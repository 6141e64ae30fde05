/*
 * Implementers supply a single string key through GetSearchKey.
 */
namespace Tortenix.Core
{
    public interface ISearchable
    {
        string GetSearchKey();
    }
}
