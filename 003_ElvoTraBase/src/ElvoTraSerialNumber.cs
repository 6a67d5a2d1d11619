/*
 * Converts integer serial numbers to and from a four-character code in base 27, most significant
 * digit first, using the ten digits plus seventeen letters in snChars as the digit symbols. Create
 * checks the range and builds the code with getSNDigits and convertToStringSN. ConvertWSNToInt
 * reverses the conversion after ThrowIfNotValid. ConvertSerialNumberToInt and
 * CreateSerialNumberString handle the text form: plain decimal below 10000, otherwise "WSN:"
 * followed by the code.
 */
using System;
using System.Linq;

namespace ElvoTra.Base
{
    public class ElvoTraSerialNumber
    {
        private ElvoTraSerialNumber(string aSerialNumber)
        {
            SerialNumber = aSerialNumber;
        }

        private static readonly int numberOfDigits = 4;
        /// <summary>
        /// A character's index in this array is its digit value, so 'C' is 10 and 'Z' is 26;
        /// reordering the array changes every existing code.
        /// </summary>
        private static readonly char[] snChars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'C', 'F', 'G', 'H', 'J', 'K', 'L', 'M', 'N', 'P', 'R', 'T', 'V', 'W', 'X', 'Y', 'Z' };

        public string SerialNumber { get; }

        public static ElvoTraSerialNumber Create(int aSerialNumber)
        {
            // 27^4 - 1 = 531440 is the largest value that four base-27 digits can hold.
            var lMax = Math.Pow(snChars.Length, numberOfDigits) - 1;
            if (aSerialNumber > lMax || aSerialNumber < 0)
            {
                throw new ArgumentOutOfRangeException("Unable to convert string to ElvoTraSerialNumber. Largest allowed SN is: " + lMax);
            }

            return new ElvoTraSerialNumber(convertToStringSN(getSNDigits(aSerialNumber)));
        }

        /// <summary>
        /// Fills the digits from the last position backwards by repeated division, so leading
        /// positions stay zero for small values; 10000 = 13*729 + 19*27 + 10 gives digits
        /// [0,13,19,10], which convertToStringSN writes as "0HPC".
        /// </summary>
        private static int[] getSNDigits(int aSerialNumber)
        {
            int lBase = snChars.Length;
            var lDigits = new int[numberOfDigits];
            var lCurrentInt = aSerialNumber;
            for (int i = numberOfDigits - 1; i >= 0; i--)
            {
                lDigits[i] = lCurrentInt % lBase;
                lCurrentInt /= lBase;
            }

            return lDigits;
        }

        private static string convertToStringSN(int[] asDigits)
        {
            string s = "";
            for (int i = 0; i < asDigits.Length; i++)
            {
                s += snChars[asDigits[i]];
            }

            return s;
        }

        private static bool isLengthValid(string aElvoTraSerialNumber)
        {
            return aElvoTraSerialNumber.Length == numberOfDigits;
        }

        private static bool areCharsValid(string aElvoTraSerialNumber)
        {
            // Upper-casing here and in ConvertWSNToInt makes lowercase codes valid.
            aElvoTraSerialNumber = aElvoTraSerialNumber.ToUpperInvariant();
            foreach (var lItem in aElvoTraSerialNumber)
            {
                if (!snChars.Contains(lItem))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Characters are checked before length, so a bad character is reported even when the
        /// length is also wrong.
        /// </summary>
        public static void ThrowIfNotValid(string aElvoTraSerialNumber)
        {
            if (!areCharsValid(aElvoTraSerialNumber))
            {
                throw new ArgumentException("SerialNumber contains an invalid char");
            }

            if (!isLengthValid(aElvoTraSerialNumber))
            {
                throw new ArgumentException("Invalid length");
            }
        }

        public static int ConvertWSNToInt(string aWSN)
        {
            ThrowIfNotValid(aWSN);

            int lBase = snChars.Length;
            double lNumber = 0;
            int lMultiplier = 1;
            // Walks from the last character with a multiplier that grows by 27 each step; "0HPC"
            // gives 10 + 19*27 + 13*729 = 10000.
            for (int i = aWSN.Length - 1; i >= 0; i--)
            {
                int lIndex = Array.IndexOf(snChars, char.ToUpperInvariant(aWSN[i]));
                lNumber += lIndex * lMultiplier;
                lMultiplier *= lBase;
            }

            return (int)lNumber;
        }
        
        public static int ConvertSerialNumberToInt(string aElvoTraSerialNumber)
        {
            // The prefix test ignores case, and the four prefix characters are cut off before
            // decoding; text without the prefix must parse as a decimal integer or the call
            // throws.
            if (aElvoTraSerialNumber.StartsWithIgnoreCase("WSN:"))
            {
                return ConvertWSNToInt(aElvoTraSerialNumber.Substring(4, aElvoTraSerialNumber.Length - 4));
            }
            else if (int.TryParse(aElvoTraSerialNumber, out int lSnInt))
            {
                return lSnInt;
            }
            else
            {
                throw new ArgumentException("Serial Number is not a WSN and can not be converted to an integer");
            }
        }

        public static string CreateSerialNumberString(int aSerialNr)
        {
            // Values below 10000, negatives included, stay plain decimal; 10000 becomes
            // "WSN:0HPC", and ConvertSerialNumberToInt reads both forms back.
            if (aSerialNr < 10000)
            {
                return aSerialNr.ToString();
            }
            else
            {
                return "WSN:" + ElvoTraSerialNumber.Create(aSerialNr).SerialNumber;
            }
        }
    }
}
