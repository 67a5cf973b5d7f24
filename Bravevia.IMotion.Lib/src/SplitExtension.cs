using System.Collections.Generic;

namespace Bravevia.IMotion.Lib
{
    public static class SplitExtension
    {
        /// <summary>
        /// Cuts the sequence into chunks of at most size items, in order: 7 items by 3 give 3, 3, 1.
        /// </summary>
        public static IEnumerable<T[]> Split<T>(this IEnumerable<T> source, int size)
        {
            var chunk = new List<T>(size);
            foreach (var item in source)
            {
                chunk.Add(item);
                if (chunk.Count == size)
                {
                    yield return chunk.ToArray();
                    chunk.Clear();
                }
            }
            if (chunk.Count > 0)
            {
                yield return chunk.ToArray();
            }
        }
    }
}
