using System;
using System.Collections.Generic;
using System.Linq;

namespace Nortaza.Gateway.Utils
{
    #region Array extensions class
    static class ArrayExtensions
    {
        /// <summary>
        /// Array.Resize allocates a new array, so the caller's first array is left unchanged. For
        /// example, [1,2] and [3] give a new [1,2,3].
        /// </summary>
        internal static T[] Concat<T>(this T[] first, T[] second)
        {
            var offset = first.Length;
            Array.Resize(ref first, first.Length + second.Length);
            Array.Copy(second, 0, first, offset, second.Length);
            return first;
        }

        /// <summary>Returns a specified number of contiguous elements from a sequence.</summary>
        /// <returns>A sequence that contains the specified number of elements.</returns>
        /// <param name="source">Sequence.</param>
        /// <param name="start">The start index.</param>
        /// <param name="length">The length.</param>
        /// <typeparam name="T">The type of the elements of source.</typeparam>
        internal static T[] GetRange<T>(this T[] source, int start, int length)
        {
            // Array.Copy throws when start + length runs past the end of source.
            var partialSequence = new T[length];
            Array.Copy(source, start, partialSequence, 0, length);
            return partialSequence;
        }
    }
    #endregion

    #region Enums Class
    public static class EnumExtensions
    {
        public static IEnumerable<T> GetEnumValues<T>()
        {
            // Every enum type derives directly from System.Enum, so any other T is rejected here.
            if (typeof(T).BaseType != typeof(Enum))
                throw new ArgumentException("T must be of type System.Enum");

            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        public static IEnumerable<Enum> GetEnumValues(this Enum @enum)
        {
            if (@enum == null)
                throw new ArgumentNullException(nameof(@enum));

            return Enum.GetValues(@enum.GetType()).Cast<Enum>();
        }
    }
    #endregion
}
