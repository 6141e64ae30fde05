/*
 * Filters items by substring match against precomputed key strings. Callers pass a list of keys
 * and a dictionary from each key to its item, and each search method walks that list on a
 * thread-pool task. It collects the item of every key containing the lowercased search text.
 * CreateSearchKey builds such keys by lowercasing fields and joining them with '#'.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Tortenix.Core.Utils;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.ViewModels;

namespace Tortenix.Core.Services
{
    public class SearchService : ISearchService
    {
        /// <summary>
        /// Use this Method for observable collections
        /// </summary>
        /// <typeparam name="TItem"></typeparam>
        /// <param name="searchKey"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public async Task<ObservableCollection<TItem>> GetObserverableItems<TItem>(string searchKey, ObservableCollection<TItem> items, List<string> searchKeys, Dictionary<string, TItem> searchDictionary)
        {
            // Null or empty search text returns a new empty collection, not the unfiltered items.
            if (searchKey != "" && searchKey != null)
            {
                // Only the search text is lowercased, with the current culture. Keys are compared
                // as stored, so they must already be lowercase, as CreateSearchKey produces them.
                searchKey = searchKey.ToLower();

                // The loop runs on a thread-pool thread. The collection is filled there and
                // returned only when complete.
                return await Task.Run(() =>
                {
                    //Memory Problem with X-Amarin and Linq
                    var searchItems = new ObservableCollection<TItem>();
                    for (int i = 0; i < searchKeys.Count; i++)
                    {
                        var key = searchKeys[i];
                        // string.Contains is an ordinal substring test, so "ber" matches
                        // "a12#berlin#". A key listed twice adds its item twice, and results keep
                        // searchKeys order.
                        if (key.Contains(searchKey))
                        {
                            // The indexer throws KeyNotFoundException for a key absent from the
                            // dictionary. The exception surfaces through the await.
                            searchItems.Add(searchDictionary[key]);
                        }
                    }

                    return searchItems;
                });
            }

            return new ObservableCollection<TItem>();
        }

        /// <summary>
        /// Use this Method for normal collections
        /// </summary>
        /// <typeparam name="TItem"></typeparam>
        /// <param name="searchKey"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public async Task<ObservableCollection<TItem>> GetObserverableItems<TItem>(string searchKey, List<TItem> items, List<string> searchKeys, Dictionary<string, TItem> searchDictionary)
        {
            // Same filtering as the ObservableCollection overload. Only the type of the items
            // argument differs.
            if (searchKey != "" && searchKey != null)
            {
                searchKey = searchKey.ToLower();

                return await Task.Run(() =>
                {
                    //Memory Problem with X-Amarin and Linq
                    var searchItems = new ObservableCollection<TItem>();
                    for (int i = 0; i < searchKeys.Count; i++)
                    {
                        var key = searchKeys[i];
                        if (key.Contains(searchKey))
                        {
                            searchItems.Add(searchDictionary[key]);
                        }
                    }

                    return searchItems;
                });
            }

            return new ObservableCollection<TItem>();
        }

        public async Task<List<TItem>> GetItems<TItem>(string searchKey, List<TItem> items, List<string> searchKeys, Dictionary<string, TItem> searchDictionary)
        {
            if (searchKey != "" && searchKey != null)
            {
                searchKey = searchKey.ToLower();

                return await Task.Run(() =>
                {
                    //Memory Problem with X-Amarin and Linq
                    var searchItems = new List<TItem>();
                    for (int i = 0; i < searchKeys.Count; i++)
                    {
                        var key = searchKeys[i];
                        if (key.Contains(searchKey))
                        {
                            searchItems.Add(searchDictionary[key]);
                        }
                    }

                    return searchItems;
                });
            }

            // Blank search text returns the caller's own list instance, not an empty list or a
            // copy.
            return items;
        }

        /// <summary>
        /// Appends each key lowercased and followed by '#', so {"A12", "Berlin"} gives
        /// "a12#berlin#". The separator stops a term from spanning fields, so "12ber" does not
        /// match. A null element throws NullReferenceException.
        /// </summary>
        public string CreateSearchKey(string[] keys, bool caseSensitive = false)
        {
            string searchKey = null;

            // A null or empty array leaves the result null. Concatenating onto null acts as an
            // empty string, so the first key starts the text.
            if (keys != null)
            {
                if (caseSensitive)
                {
                    for (int i = 0; i < keys.Length; i++)
                    {
                        searchKey = searchKey + keys[i].ToLower() + "#";
                    }
                }
                else
                {
                    for (int i = 0; i < keys.Length; i++)
                    {
                        searchKey = searchKey + keys[i].ToLower() + "#";
                    }
                }
            }

            return searchKey;
        }
    }
}
