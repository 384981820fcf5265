using System;

using Microsoft.Xna.Framework;

namespace TrafficTrouble
{
    /// <summary>
    /// Represents a class with some handy extension methods.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    public static class Util
    {
        /// <summary>
        /// Gets the width of a two-dimensional array.
        /// </summary>
        /// <typeparam name="T">The type of items contained in the two-dimensional array.</typeparam>
        /// <param name="array">The two-dimensional array to get the length of.</param>
        /// <returns>The width of the array.</returns>
        public static int Width<T>(this T[,] array)
        {
            // Dimension 0 is the width, so arrays used with these helpers are indexed [x, y].
            return array.GetLength(0);
        }

        /// <summary>
        /// Gets the height of a two-dimensional array.
        /// </summary>
        /// <typeparam name="T">The type of items contained in the two-dimensional array.</typeparam>
        /// <param name="array">The two-dimensional array to get the length of.</param>
        /// <returns>The height of the array.</returns>
        public static int Height<T>(this T[,] array)
        {
            return array.GetLength(1);
        }

        /// <summary>
        /// Replaces a character at an index with a different character.
        /// </summary>
        /// <param name="str">The string upon which to perform the operation.</param>
        /// <param name="index">The index at which the old character is located.</param>
        /// <param name="newChar">The new character which will replace the old character.</param>
        /// <returns>The resultant string.</returns>
        public static string ReplaceCharAt(this string str, int index, Char newChar)
        {
            // index must lie in 0..Length-1, or Remove or Substring throws. Strings are immutable,
            // so only the returned value holds the change: "abc" with index 1 and 'x' gives "a" +
            // 'x' + "c" = "axc".
            string lpart = str.Remove(index); // Remove everything after the char to be replaced.
            string rpart = str.Substring(index + 1); // Trim all the heck out of this thing.
            str = (lpart + newChar + rpart); // Success!
            return str;
        }

        /// <summary>
        /// Returns a new array produced by the application of the given mapping function,
        /// leaving the original array unchanged.
        /// </summary>
        /// <typeparam name="T">The type of items contained in the array.</typeparam>
        /// <param name="array">The array to perform the mapping function on.</param>
        /// <param name="map">The mapping function, which accepts one value and returns another.</param>
        /// <returns>The new array which is the product of the map function being applied to all elements in the original array.</returns>
        public static T[] Map<T>(this T[] array, Func<T, T> map)
        {
            // The result has the input's length, so an empty array gives an empty array without
            // calling map; elements are mapped in index order.
            T[] newArray = new T[array.Length];
            for (int i = 0; i < array.Length; i++)
                newArray[i] = map(array[i]);
            return newArray;
        }

        /// <summary>
        /// Determines whether a given Vector points to a point contained within a given rectangle.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <param name="point">The point to check for containedness.</param>
        /// <returns>True if the point lies within the rectangle.</returns>
        public static bool Contains(this Rectangle rect, Vector2 point)
        {
            // Left and top edges are inside, right and bottom edges are not: for a 10x10 rectangle
            // at (0, 0), x = 9.9 is inside and x = 10 is not.
            return (point.X >= rect.X &&
                    point.X < (rect.X + rect.Width) &&
                    point.Y >= rect.Y &&
                    point.Y < (rect.Y + rect.Height));
        }
    }
}
