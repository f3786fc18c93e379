using System.Collections.Generic;

namespace NormeVex
{
    public static class Extensions
    {
        /// <summary>
        /// An array holding only this item.
        /// </summary>
        public static T[] ListFromItem<T>(this T item) => new[] { item };

        /// <summary>
        /// This item followed by the other.
        /// </summary>
        public static IEnumerable<T> Append<T>(this T item, T other) => new[] { item, other };
    }
}
