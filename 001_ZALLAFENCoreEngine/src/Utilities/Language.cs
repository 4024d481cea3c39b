/*
 * Extension and static helpers that split a string into a padded array, join an array with a
 * delimiter, and convert ints to and from enum values.
 */
using System;
using System.Linq;

namespace ZALLAFEN.Core.Engine.Utilities
{
    public static class Language
    {
        /// <summary>
        /// Splits a string on the delimiter, padding with empty entries to at least the given length
        /// </summary>
        public static String[] FormulateArray(this String processString, char delimiter, int length = 0)
        {
            String[] parts = processString.Split(delimiter);

            if (parts.Length >= length)
            {
                return parts;
            }

            // Pads with empty strings up to exactly length; e.g. "a,b" with length 4 gives a, b
            // and two empty entries.
            return parts.Concat(Enumerable.Repeat(String.Empty, length - parts.Length)).ToArray();
        }

        public static String FormulateString(String[] data, String delimiter)
        {
            return String.Join(delimiter, data);
        }

        public static T GetEnum<T>(int value)
        {
            return (T)Enum.ToObject(typeof(T), value);
        }

        public static int GetEnumInt<T>(T value)
        {
            return Convert.ToInt32(value);
        }
    }
}
