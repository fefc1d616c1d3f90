/*
 * Converts a database array value into nullable ints padded with nulls up to a requested length,
 * and pads string arrays the same way. Typed short and int arrays are converted directly. Other
 * arrays and brace-delimited text go through one shared loop: it keeps Int32 elements, parses the
 * rest from their text, and leaves unparseable or null entries as null.
 */
using System;
using System.Linq;

namespace ElvoZo {
    public class PSqlArrays {
        public static int?[] ParseInt(object array, int length) {
            if (array == null || array is DBNull) {
                // Null or DBNull yields an all-null array of exactly the requested length.
                return new int?[length];
            }
            Type type = array.GetType();
            if (type.IsArray) {
                if (typeof(short).IsAssignableFrom(type.GetElementType())) {
                    var values = (from i in (short[])array select (int?)i);
                    // Shorter input is padded and longer input is kept whole; short[]{3,4} with
                    // length 4 gives {3,4,null,null}.
                    return (values.Count() < length ? values.Concat(new int ?[length - values.Count()]) : values).ToArray();
                } else if (typeof(int).IsAssignableFrom(type.GetElementType())) {
                    var values = (from i in (int[])array select (int?)i);
                    return (values.Count() < length ? values.Concat(new int?[length - values.Count()]) : values).ToArray();
                } else {
                    // Arrays of any other element type are handled as object[] by the generic loop
                    // below.
                    array = (object[])array;
                }
            } else if (array is string) {
                string s = array as string;
                // The empty literal holds no values: an all-null list of the requested length.
                if (s == @"{}") return new int?[length];
                // Drops the first and last character, the braces, so "{5,NULL}" becomes "5,NULL"
                // and splits into "5" and "NULL".
                s = s.Substring(1, s.Length - 2);
                array = s.Split(',');
            } else {
                // Values that are not arrays or strings return null rather than an array.
                return null;
            }
            int result;
            // The size is the larger of the element count and length, so slots past the input stay
            // null.
            int?[] parse = new int?[Math.Max(((object[])array).Length, length)];
            for (int i = 0; i < ((object[])array).Length; i++) {
                if (((object[])array)[i] is Int32)
                {
                    parse[i] = (Int32)((object[])array)[i];
                }
                else
                    if (((object[])array)[i] != null && Int32.TryParse(((object[])array)[i].ToString(), out result))
                    {
                        parse[i] = result;
                    }
                    else
                    {
                        parse[i] = null;
                    }
            }
            return parse;
        }

        public static string[] ParseString(object array, int length) {
            // Only a string[] is copied out, padded with nulls when shorter than length; anything
            // else, including null, yields an all-null array of that length.
            if (array is string[]) {
                string[] s = array as string[];
                if (s.Length < length) {
                    return s.Concat(new string[length - s.Length]).ToArray();
                } else {
                    return s;
                }
            }
            return new string[length];
        }
    }
}
