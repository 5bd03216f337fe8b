/*
 * Extension helpers that copy a sub-range of an array with support for a negative end, place a
 * view in a Xamarin.Forms Grid cell after checking its position and span, and drop the last
 * character of a string.
 */
using System;
using Xamarin.Forms;

namespace Elsavan.Utility
{
    public static class Extensions
    {
        /// <summary>
        /// end is exclusive, and a negative end counts back from the length, so for a 5-element
        /// array Slice(1, -1) gives end 4 and len 3 and copies indices 1 to 3.
        /// </summary>
        public static T[] Slice<T>(this T[] source, int start, int end)
        {
            // Handles negative ends.
            if (end < 0)
            {
                end = source.Length + end;
            }
            if (end > source.Length)
            {
                end = source.Length;     
            }
            int len = end - start;
            // An end before start gives an empty array rather than an allocation with a negative
            // length.
            if (end < start) return new T[]{};
            // Return new array.
            T[] res = new T[len];
            for (int i = 0; i < len; i++)
            {   
                res[i] = source[i + start];
            }
            return res;
        }

        public static void AddChild(this Grid grid, View view, int row, int column, int rowspan = 1, int columnspan = 1)
        {
            if (row < 0)
                throw new ArgumentOutOfRangeException("row");

            if (column < 0)
                throw new ArgumentOutOfRangeException("column");

            if (rowspan <= 0)
                throw new ArgumentOutOfRangeException("rowspan");

            if (columnspan <= 0)
                throw new ArgumentOutOfRangeException("columnspan");

            if (view == null)
                throw new ArgumentNullException("view");

            // The attached row and column properties are set before the view joins Children, so
            // the grid already has the final cell when the view is added.
            Grid.SetRow(view, row);
            Grid.SetRowSpan(view, rowspan);
            Grid.SetColumn(view, column);
            Grid.SetColumnSpan(view, columnspan);
            grid.Children.Add(view);
        }

        /// <summary>
        /// Null and empty strings come back unchanged; otherwise "abc" becomes "ab".
        /// </summary>
        public static string TrimLastCharacter(this string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;
            return str.Substring(0, str.Length - 1);
        }
    }
}
