/*
 * Splits a sequence into consecutive lists of chunkSize items by grouping on index / chunkSize;
 * items a to e with chunkSize 2 give [a,b], [c,d], [e].
 */
using System.Collections.Generic;
using System.Linq;

namespace Tortenix.Core.Extensions
{
    public static class CollectionExtensions
    {
        public static IEnumerable<IEnumerable<T>> SplitList<T>(this IEnumerable<T> source, int chunkSize)
        {
            return source.Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / chunkSize)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }
    }
}
