/*
 * String helpers for case-insensitive search and comparison and for number formatting and parsing
 * with a fixed culture. The search helpers treat a null search string as no match instead of
 * throwing, while a null source string throws as any instance call does. The invariant helpers
 * always use a dot as the decimal separator, whereas TryParseInt and ParseIntBetterException use
 * the current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ElvoTra.Base
{
    public static class StringExtensions
    {
        public static int[] AllIndexesOfIgnoreCase(this string str, string substr)
        {
            // Matches are found left to right and do not overlap, because the search resumes after
            // each match: "abABab" with "ab" gives 0, 2, 4, while "aaa" with "aa" gives only 0.
            // Unlike the other helpers, this one compares ordinally.
            if (string.IsNullOrEmpty(substr))
                return new int[0];
            var indexes = new List<int>();

            int startIndex = 0;
            while (true)
            {
                int index = str.IndexOf(substr, StringComparison.OrdinalIgnoreCase);
                if (index == -1)
                    break;

                // str is cut after each match and startIndex counts the characters cut so far, so
                // adding it maps the index in the shorter string back to the original.
                indexes.Add(index + startIndex);
                str = str.Substring(index + substr.Length);
                startIndex += index + substr.Length;
            }

            return indexes.ToArray();
        }

        public static int IndexOfIgnoreCase(this string str, string substr)
        {
            if (substr == null)
                return -1;
            return str.IndexOf(substr, StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool StartsWithIgnoreCase(this string str, string substr)
        {
            if (substr == null)
                return false;
            return str.StartsWith(substr, StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool EndsWithIgnoreCase(this string str, string substr)
        {
            if (substr == null)
                return false;
            return str.EndsWith(substr, StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool EqualsIgnoreCase(this string str, string substr)
        {
            if (substr == null)
                return false;
            return str.Equals(substr, StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool ContainsIgnoreCase(this string str, string strToFind)
        {
            if (strToFind == null)
                return false;
            return str.IndexOf(strToFind, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// A null format means general formatting; 1.5 becomes "1.5" even where the current culture
        /// uses a comma.
        /// </summary>
        public static string ToStringInvariant(this float aNumber, string aFormat = null)
        {
            return aNumber.ToString(aFormat, CultureInfo.InvariantCulture);
        }

        public static string ToStringInvariant(this double aNumber, string aFormat = null)
        {
            return aNumber.ToString(aFormat, CultureInfo.InvariantCulture);
        }

        public static float ParseFloatInvariant(this string aNumberString)
        {
            // Parse without explicit styles also accepts thousands separators, so "1,000" gives
            // 1000 here, while the TryParse variants use NumberStyles.Float and reject it;
            // malformed input throws.
            return float.Parse(aNumberString, CultureInfo.InvariantCulture);
        }

        public static double ParseDoubleInvariant(this string aNumberString)
        {
            return double.Parse(aNumberString, CultureInfo.InvariantCulture);
        }

        public static float? TryParseFloatInvariant(this string aNumberString)
        {
            float result;

            // Returns null instead of throwing on null or malformed input; NumberStyles.Float
            // allows surrounding whitespace, a sign, a decimal point and an exponent.
            if (float.TryParse(aNumberString, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }
        public static double? TryParseDoubleInvariant(this string aNumberString)
        {
            double result;

            if (double.TryParse(aNumberString, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        public static int? TryParseInt(this string aNumberString)
        {
            // Uses the current culture and integer styles; null, empty, non-numeric or
            // out-of-range text gives null.
            if (!int.TryParse(aNumberString, out var result))
            {
                return null;
            }

            return result; 
        }

        /// <summary>
        /// For better exceptions
        /// </summary>
        /// <param name="aNumberString"></param>
        /// <returns></returns>
        public static int ParseIntBetterException(this string aNumberString)
        {
            if (!int.TryParse(aNumberString, out var result))
            {
                // Any input that int.TryParse rejects, overflow included, ends here with the text
                // quoted in the message; a null input shows as empty quotes.
                throw new ElvoTraParseException($"Can't parse \"{aNumberString}\" to integer");
            }

            return result;
        }
    }
}
