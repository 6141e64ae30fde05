/*
 * Searches item collections with a search key in three generic forms that differ only in whether a
 * List or an ObservableCollection goes in and comes out. Each form takes the key list and a
 * dictionary mapping strings to items.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Tortenix.Core.Services.Interfaces
{
    public interface ISearchService
    {
        Task<List<TItem>> GetItems<TItem>(string searchKey, List<TItem> items, List<string> searchKeys, Dictionary<string, TItem> searchDictionary);
        Task<ObservableCollection<TItem>> GetObserverableItems<TItem>(string searchKey, List<TItem> items, List<string> searchKeys, Dictionary<string, TItem> searchDictionary);
        Task<ObservableCollection<TItem>> GetObserverableItems<TItem>(string searchKey, ObservableCollection<TItem> items, List<string> searchKeys, Dictionary<string, TItem> searchDictionary);

    /// <summary>
    /// Takes an array of keys and returns a single string; caseSensitive is false unless passed.
    /// </summary>
    string CreateSearchKey(string[] keys, bool caseSensitive = false);
    }
}
