/*
 * Copies a run of elements from an array into a new array, cut short at the source's end.
 */
using System;
using System.Linq;

namespace SuperTicker.ClientAPI
{
    public static partial class ContentManager
    {
        public static T[] SubArray<T>(this T[] data, int index, int length = 0)
        {
            // The default length of 0 gives an empty array; with 10 elements, index 7 and length
            // 5, the result holds 3.
            length = Math.Min(length, data.Length - index);
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
