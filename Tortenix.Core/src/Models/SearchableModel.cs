/*
 * Base for list screens. It holds the full item list, the keys that can be searched, and a map
 * from string key to item.
 */
using System;
using System.Collections.Generic;

namespace Tortenix.Core.Models
{
    public class SearchableModel<T>
    {
        public List<T> ItemsSource { get; set; }
        public List<String> SearchKeys { get; set; }
        /// <summary>
        /// Keys are strings, so two items under the same key cannot both be stored.
        /// </summary>
        public Dictionary<string, T> SearchDictionary { get; set; }
    }
}
