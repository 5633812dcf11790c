/*
 * Array helpers that treat a null array as empty, both when appending one element and when reading
 * the first element.
 */
using System;
using System.Linq;

namespace Osci.Messaging.Core
{
    internal static class ArrayHelper
    {
        public static T[] CreateExpanded<T>(this T[] original, T value)
        {
            if (original == null)
            {
                return new[] { value };
            }

            // The original array stays unchanged; for example, a length-2 input yields a new
            // length-3 array with value last.
            T[] expanded = new T[original.Length + 1];
            original.CopyTo(expanded, 0);
            expanded[original.Length] = value;

            return expanded;
        }

        public static T FirstOrDefault<T>(T[] array)
        {
            return array == null ? default(T) : array.FirstOrDefault();
        }
    }
}
