/*
 * Extension helpers that append one item to a sequence or an array, producing a new result each
 * time.
 */
using System.Collections.Generic;
using System.Linq;

namespace SuperTicker.Player.Common.ViewModel
{
    public static class CollectionHelper
    {
        /// <summary>
        /// A null sequence counts as empty: AddToArray on a null int array with 5 gives [5], and
        /// [1, 2] with 3 gives a new [1, 2, 3].
        /// </summary>
        public static IEnumerable<T> Add<T>(this IEnumerable<T> sequence, T item)
        {
            return (sequence ?? Enumerable.Empty<T>()).Concat(new[] { item });
        }

        public static T[] AddToArray<T>(this T[] sequence, T item)
        {
            return sequence.Add(item).ToArray();
        }
   }
}
