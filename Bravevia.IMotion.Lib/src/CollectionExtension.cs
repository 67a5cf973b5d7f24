/*
 * Adds stateless helpers for collections: read-only dictionary wrappers and a tail-taking iterator
 * that reads an indexed list from a computed start.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Bravevia.IMotion.Lib
{
    /// <summary>
    ///     集合拓展
    /// </summary>
    public static class CollectionExtension
    {
        public static ReadOnlyDictionary<TKey, TValue> ToReadOnlyDictionary<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            // The wrapper is a view over the given dictionary, so later changes to that dictionary
            // show through it.
            return new ReadOnlyDictionary<TKey, TValue>(dictionary);
        }

        public static ReadOnlyDictionary<TKey, TValue> ToReadOnlyDictionary<TSource, TKey, TValue>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector)
        {
            // ToDictionary throws on a duplicate key, so the selectors must produce unique keys.
            return new ReadOnlyDictionary<TKey, TValue>(source.ToDictionary(keySelector, valueSelector));
        }

        /// <summary>
        ///     最后count个元素，不足时返回全部
        /// </summary>
        public static IEnumerable<T> Last<T>(this IList<T> source, int count)
        {
            // For example, 5 items and a count of 3 start at index 2. A count of zero or less
            // starts at Count and yields nothing. Iteration is deferred until the result is
            // enumerated.
            for (int i = Math.Max(0, source.Count - count); i < source.Count; i++)
            {
                yield return source[i];
            }
        }
    }
}
