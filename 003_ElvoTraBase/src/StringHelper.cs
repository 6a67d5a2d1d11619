/*
 * Collects static helpers for formatting, splitting, wrapping and truncating strings, plus a
 * comparer that orders strings in natural numeric order. Each helper works only on its arguments,
 * with no shared state. The exceptions are the date helpers, which read the current local clock,
 * and the random-string helpers, which draw from a cryptographic generator. Several helpers rely
 * on each other: GetUniqueStrongRandomStringOrThrow retries GetStrongRandomString, and
 * CombineTruncateStringsInMiddleWithDotsIfTooLong splits its length budget with
 * TruncateStringWithDotsInMiddleIfTooLong.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ElvoTra.Base
{
    public static class StringHelper
    {
        /// <summary>
        /// The attribute lets nullable analysis treat the argument as non-null wherever this
        /// returns false.
        /// </summary>
        public static bool IsNullOrWS([NotNullWhen(false)] string aString)
        {
            return string.IsNullOrWhiteSpace(aString);
        }


        /// <summary>
        /// Day-first date with 24-hour time, for example 05.03.2021 14:07:09.
        /// </summary>
        public static string ElvoTraDateTimeFormatForEventLogEntry { get; } = "dd.MM.yyyy HH:mm:ss";

        public static string GetDateAndTimeStringForFileName()
        {
            // Hyphens replace the colons in the time, since colons are not allowed in Windows file
            // names.
            return DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
        }

        public static string GetDateAndTimeStringForFileNameNoSpaces()
        {
            return DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
        }

        public static byte[] StringToBytesUseBlockCopy(string str)
        {
            // Each char is copied as its two raw UTF-16 bytes in machine byte order, so "ab" gives
            // 4 bytes.
            byte[] result = new byte[str.Length * sizeof(char)];
            Buffer.BlockCopy(str.ToCharArray(), 0, result, 0, result.Length);
            return result;
        }

        public static string BytesToStringUseBlockCopy(byte[] bytes)
        {
            // An odd byte count is rounded down to whole chars, so the last byte is not copied.
            char[] result = new char[bytes.Length / sizeof(char)];
            Buffer.BlockCopy(bytes, 0, result, 0, result.Length * sizeof(char));
            return new string(result);
        }

        public static string RemoveLineBreaks(string aString, string aSeparator = "")
        {
            if (aString == null)
                return null;

            // Replacing "\r\n" first makes a Windows line break yield one separator, not two. A
            // lone "\r" is left in place.
            aString = aString.Replace("\r\n", aSeparator);
            aString = aString.Replace("\n", aSeparator);

            return aString;
        }

        public static string RemoveControlCharsAndMultipleSpaces(string aContent)
        {
            // Leading spaces and control chars are dropped, and every later run of them becomes
            // one space. For example, "\t a\r\nb  " gives "a b ": the tab and space are skipped,
            // '\r' becomes a space, '\n' is skipped after that space, and one trailing space
            // stays.
            Func<char, bool> isSpaceOrControl = c => c == ' ' || Char.IsControl(c);

            StringBuilder result = new StringBuilder();
            char prevChar = ' ';
            bool wasLastCharControlOrFirstCharInContent = false;

            for (int i = 0; i < aContent.Length; i++)
            {
                char currentChar = aContent[i];
                if (isSpaceOrControl(currentChar))
                {
                    // The flag turns true at the first kept char and never turns false again, so
                    // it only marks that some content has been seen.
                    if (!wasLastCharControlOrFirstCharInContent || prevChar == ' ')
                        continue;

                    currentChar = ' ';
                }

                result.Append(currentChar);
                prevChar = currentChar;
                wasLastCharControlOrFirstCharInContent = true;
            }

            return result.ToString();
        }

        public static string ReplaceNewLineByStringAvoidMultipleNewLines(string aText, string aReplaceString)
        {
            aText = aText.Replace("\r\n", "\n");
            // Replace makes a single non-overlapping pass, so each pair of newlines becomes one:
            // two become one, and three become two.
            aText = aText.Replace("\n\n", "\n");
            return aText.Replace("\n", aReplaceString);
        }

        public static string ReplaceNewLineByCarriageReturnAndNewLine(string aText)
        {
            // Normalising to "\n" first keeps existing "\r\n" pairs from turning into "\r\r\n".
            return aText.Replace("\r\n", "\n").Replace("\n", "\r\n");
        }

        public static string ReplaceAllCharsNotInList(string aString, IEnumerable<char> aAllowedChars, char aReplaceChar)
        {
            // Each char is looked up in the allowed sequence with Contains. For example, "a-b"
            // with allowed "ab" and '_' gives "a_b".
            return new string(aString.Select(x => aAllowedChars.Contains(x) ? x : aReplaceChar).ToArray());
        }

        public static string ReplaceForbiddenCharactersFromHTTPURL(string aURL)
        {
            // Trimming first removes edge whitespace instead of encoding it. "\r" is dropped so
            // that "\r\n" becomes a single %20; for example, "a b\r\nc" gives "a%20b%20c".
            aURL = aURL.Trim();
            aURL = aURL.Replace(" ", "%20");
            aURL = aURL.Replace("\r", "");
            aURL = aURL.Replace("\n", "%20");
            aURL = aURL.Replace("\t", "%20");
            return aURL;
        }

        /// <summary>
        /// Removes the words and gives them back in the order they are found. Both string compare and search ignores case.
        /// </summary>
        public static string[] GetAndRemoveWordsFromStringCaseInsensitive(ref string aContent, params string[] aWordsToRemove)
        {
            var removedWords = new List<string>();
            string remainingString = "";

            // This assumes single space separators between cut words.
            var words = aContent.Split(' ');
            for (int i = 0; i < words.Length; i++)
            {
                var word = words[i];
                // Returned words keep their original casing. For example, "Foo bar BAZ" with "baz"
                // returns ["BAZ"] and leaves "Foo bar".
                if (aWordsToRemove.Any(x => x.EqualsIgnoreCase(word)))
                    removedWords.Add(word);
                else
                {
                    if (remainingString != "")
                        remainingString += " ";
                    remainingString += word;
                }
            }
            aContent = remainingString;
            return removedWords.ToArray();
        }

        /// <summary>
        /// Splits a string at spaces into words. Words surrounded by quotation marks (") will stay as complete string.
        /// </summary>
        public static string[] GetWordsOrQuotation(this string aContent)
        {
            var myWords = new List<string>();
            if (aContent != null)
            {
                // The first alternative takes a quoted run lazily up to the next quote, and the
                // second takes any run of non-spaces. For example, a "b c" d gives ["a", "b c",
                // "d"]. An empty pair of quotes matches as a plain run, becomes empty after the
                // quotes are stripped, and is filtered out. Null input gives an empty array.
                myWords = Regex.Matches(aContent, @"[\""].+?[\""]|[^ ]+")
                    .Cast<Match>()
                    .Select(m => m.Value.Trim('"'))
                    .Select(m => m.Replace("\"", ""))
                    .Where(m => !string.IsNullOrWhiteSpace(m)).ToList();
            }

            return myWords.ToArray();
        }

        /// <summary>
        /// Creates a strong random string with the combination of upper-case letters and numbers.
        /// </summary>
        public static string GetStrongRandomString(int aNumChars)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ" + "1234567890";
            var charArray = chars.ToCharArray();
            var randomBytes = new byte[aNumChars];

            using (var rng = RandomNumberGenerator.Create())
            {
                // Non-zero bytes give values 1 to 255, and each value is mapped to one of the 36
                // chars by rand % 36. For example, byte 37 gives index 1, which is 'B'.
                rng.GetNonZeroBytes(randomBytes);
                var res = new StringBuilder(aNumChars);
                foreach (byte rand in randomBytes)
                {
                    res.Append(charArray[(rand % charArray.Length)]);
                }
                return res.ToString();
            }
        }

        /// <summary>
        /// Keeps creating random strings until one is found that is not in the aExistingStrings.
        /// Throws exception if after 1000 tries the no unique string is found.
        /// </summary>
        public static string GetUniqueStrongRandomStringOrThrow(IEnumerable<string> aExistingStrings, int aLength = 10)
        {
            // The candidate set is enumerated again on every try, with up to 1000 tries in all.
            for (int i = 0; i < 1000; i++)
            {
                var tmp = GetStrongRandomString(aLength);
                if (!aExistingStrings.Contains(tmp))
                    return tmp;
            }
            throw new ArgumentException("Unable to find a unique string.");
        }

        public static string[] SplitNewLine(this string aString)
        {
            // Every "\r" is removed, lone ones included, before splitting on "\n". A trailing
            // newline gives a trailing empty element.
            aString = aString.Replace("\r", "");
            return aString.Split(new[] {'\n'}).ToArray();
        }

        public static string StringListToString(this IEnumerable<string> stringList, string aSeparator = "\r\n")
        {
            string myString = "";
            foreach (string myLoopString in stringList)
            {
                // The separator depends on the text built so far, so leading empty items vanish:
                // ["", "a"] gives "a". Later empty items still add separators: ["a", "", "b"]
                // gives "a", two separators, then "b".
                if (myString != "")
                    myString += aSeparator;
                myString += myLoopString;
            }
            return myString;
        }

        public static string Combine(this string aString, string aSeparator, params string[] aStringsToAdd)
        {
            // The receiver becomes the first item, and null or whitespace items are skipped. For
            // example, "a".Combine(", ", "", "b") gives "a, b".
            var stringsArray = aStringsToAdd.Prepend(aString).ToArray();
            return CombineStrings(aSeparator, stringsArray);
        }

        public static string CombineStrings(string aSeparator, params string[] aStrings)
        {
            return string.Join(aSeparator, aStrings.Where(s => !string.IsNullOrWhiteSpace(s)));
        }

        public static string NumberOfBytesToStringWithUnit(long aNumberOfBytes)
        {
            var myStringFormat = "F1";

            if (aNumberOfBytes < 1024) return aNumberOfBytes + " Bytes";
            // Each unit is 1024 of the one below, shown with one decimal. For example, 1536 gives
            // "1.5 Kb".
            if (aNumberOfBytes < 1024 * 1024) return (aNumberOfBytes / 1024f).ToStringInvariant(myStringFormat) + " Kb";
            if (aNumberOfBytes < 1024 * 1024 * 1024) return (aNumberOfBytes / 1024f / 1024).ToStringInvariant(myStringFormat) + " MB";
            // The long literal keeps the terabyte threshold from overflowing int arithmetic.
            if (aNumberOfBytes < 1024L * 1024 * 1024 * 1024) return (aNumberOfBytes / 1024f / 1024 / 1024).ToStringInvariant(myStringFormat) + " GB";

            return (aNumberOfBytes / 1024f / 1024 / 1024 / 1024).ToStringInvariant(myStringFormat) + " TB";
        }

        /// <summary>
        /// Use string like this: "1/.." to write a fraction made oft a number.
        /// </summary>
        public static string NumberToFractionString(double aNumber, string aStringIfDivisionByZero = "?")
        {
            string myFractionStr = aStringIfDivisionByZero;
            if (Math.Abs(aNumber) > 0.000000000000000000000000000001)
                myFractionStr = ((int)(1 / aNumber)).ToString();
            return "1/" + myFractionStr;
        }

        public static string WrapString(string aString, int aMaxNumCharsPerLine, string aSeparator = "\n")
        {
            if (aMaxNumCharsPerLine < 1)
                throw new ArgumentOutOfRangeException(nameof(aMaxNumCharsPerLine));

            // Whole chunks come first and any shorter rest is added last. For example, "abcdefg"
            // with 3 gives "abc\ndef\ng", and an empty string gives "".
            int myNumChunks = aString.Length / aMaxNumCharsPerLine;
            int myNumRemainingChars = aString.Length % aMaxNumCharsPerLine;

            var myParts = Enumerable.Range(0, myNumChunks)
              .Select(i => aString.Substring(i * aMaxNumCharsPerLine, aMaxNumCharsPerLine))
              .ToList();

            var myRestString = aString.Substring(aString.Length - myNumRemainingChars, myNumRemainingChars);
            if (myRestString.Length > 0)
                myParts.Add(myRestString);

            return string.Join(aSeparator, myParts);
        }

        public static string WrapStringWords(string aString, int aMaxNumCharsPerLine, string[] aWordSeparators = null)
        {
            // Input is returned unchanged when it is empty, when the limit is 0, or when it
            // already fits.
            if (string.IsNullOrEmpty(aString) || aMaxNumCharsPerLine == 0 || aMaxNumCharsPerLine >= aString.Length)
                return aString;

            if (aWordSeparators == null)
                aWordSeparators = new[] { " " };

            StringBuilder finalResult = new StringBuilder();
            StringReader stringReader = new StringReader(aString);
            var isFirstLine = true;

            while (true)
            {
                string lineStr = stringReader.ReadLine();

                if (lineStr == null)
                    break;

                var numCharsInCurrentLine = 0;
                if (!isFirstLine)
                {
                    finalResult.AppendLine();
                    numCharsInCurrentLine = 0;
                }
                else
                    isFirstLine = false;

                // Words are split per input line with empty entries removed, and then rejoined
                // with single spaces whatever the separators were.
                var words = lineStr.Split(aWordSeparators, StringSplitOptions.RemoveEmptyEntries);
                for (int iWord = 0; iWord < words.Length; iWord++)
                {
                    string word = words[iWord];

                    // Add the ' ' between the separate words (only for the second and later words).
                    if (iWord != 0)
                    {
                        // The space is added before the fit test, so a wrapped line ends with a
                        // space. For example, "aa bb cc" with 5 gives "aa bb " then a newline then
                        // "cc". A word longer than the limit is never split.
                        finalResult.Append(" ");
                        numCharsInCurrentLine += 1;
                    }

                    // Add the separator between the two words if the new word would be put beyond the end if the max line length.
                    if (numCharsInCurrentLine + word.Length > aMaxNumCharsPerLine)
                    {
                        finalResult.AppendLine();
                        numCharsInCurrentLine = 0;
                    }

                    // Append the next word and already add length to our num current chars counter.
                    finalResult.Append(word);
                    numCharsInCurrentLine += word.Length;
                }
            }

            return finalResult.ToString();
        }

        public static string TruncateAddSuffixIfTooLong(string aString, int aMaxLengthWithoutSuffix, string aSuffix = "..")
        {
            if (aMaxLengthWithoutSuffix < 1)
                throw new ArgumentException("maxLengthWithSuffix must be > 0 !");

            // The suffix is added after the cut, so the result can be the limit plus the suffix
            // length. For example, "abcdef" with 3 gives "abc..".
            string myNewString = new string(aString.Take(aMaxLengthWithoutSuffix).ToArray());
            if (aString.Length > aMaxLengthWithoutSuffix)
                myNewString += aSuffix;

            return myNewString;
        }

        public static string CombineTruncateStringsInMiddleWithDotsIfTooLong(string aFirstString, string aSecondImportantString, int aMaxLengthIncludingDots = 50)
        {
            var myCombinedLength = 0;
            if (aFirstString != null)
                myCombinedLength += aFirstString.Length;
            if (aSecondImportantString != null)
                myCombinedLength += aSecondImportantString.Length;

            // Return the original result if it is OK.
            if (myCombinedLength <= aMaxLengthIncludingDots)
                return (aFirstString + aSecondImportantString);


            // With an empty second string, only the first is shortened.
            if (aSecondImportantString == "")
                return TruncateStringWithDotsInMiddleIfTooLong(aFirstString, aMaxLengthIncludingDots);

            // Make sure that the important string has enough of the num dots space.
            string myTruncatedImportantString = TruncateStringWithDotsInMiddleIfTooLong(aSecondImportantString, aMaxLengthIncludingDots);

            if (aSecondImportantString != null && aSecondImportantString.Length > aMaxLengthIncludingDots)
            {
                // When the second string alone exceeds the limit, only its shortened form is
                // returned and the first string is dropped.
                return myTruncatedImportantString;
            }
            else
            {
                var myImportantStringTruncatedLength = 0;
                if (myTruncatedImportantString != null)
                    myImportantStringTruncatedLength = myTruncatedImportantString.Length;

                // The first string gets whatever the second leaves. For example, with 40 and 20
                // chars and a limit of 50, the first is cut to 30 including its dots, for 50 in
                // total. A null second string leaves the whole limit to the first.
                var myRemainingLength = aMaxLengthIncludingDots - myImportantStringTruncatedLength;

                return (TruncateStringWithDotsInMiddleIfTooLong(aFirstString, myRemainingLength) + aSecondImportantString);
            }
        }

        // Shortens and string in the middle using " .. " as placeholder between the two blocks.
        public static string TruncateStringWithDotsInMiddleIfTooLong(string aOriginalString, int aMaxLengthIncludingDots = 50)
        {
            int myNumDotsInMiddle = 2;

            if (aMaxLengthIncludingDots < 0)
                throw new ArgumentException("aMaxLengthIncludingDots is < 0 !");

            // The placeholder is min(2, limit) plain dots, so a limit of 1 yields ".", and 0
            // yields "".
            myNumDotsInMiddle = Math.Min(myNumDotsInMiddle, aMaxLengthIncludingDots);

            if (string.IsNullOrWhiteSpace(aOriginalString))
                return aOriginalString;

            // Existing string is not too long. No need to cut it.
            if (aOriginalString.Length <= aMaxLengthIncludingDots)
                return aOriginalString;

            // Retrieve current number of chars of start block. Needs funny rounding.
            var myMaxCharsStart = (int)Math.Ceiling(aMaxLengthIncludingDots / 2f) - (int)Math.Ceiling(myNumDotsInMiddle / 2f);
            var myStartBlock = "";
            if (myMaxCharsStart > 0)
                myStartBlock = aOriginalString.Substring(0, myMaxCharsStart);

            var myEndBlock = "";
            var myMaxCharsEnd = aMaxLengthIncludingDots - myMaxCharsStart - myNumDotsInMiddle;
            var myStartIndex = aOriginalString.Length - myMaxCharsEnd;
            // When the end block length is 0, the start index equals the length and no end text is
            // taken.
            if (myStartIndex < aOriginalString.Length)
                myEndBlock = aOriginalString.Substring(myStartIndex, myMaxCharsEnd);

            string myDotString = "";
            for (int i = 0; i < myNumDotsInMiddle; i++)
                myDotString += ".";

            return myStartBlock + myDotString + myEndBlock;
        }
    }

    /// <summary>
    /// Orders strings as Windows Explorer does, comparing digit runs by value, so "file2" sorts
    /// before "file10". It calls the Windows shlwapi function, so it depends on Windows.
    /// </summary>
    public sealed class StringNaturalComparer : IComparer<string>
    {
        [System.Runtime.InteropServices.DllImport("shlwapi.dll", EntryPoint = "StrCmpLogicalW", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string psz1, string psz2);

        private StringNaturalComparer()
        {
        }

        /// <summary>
        /// The constructor is private, so this shared instance is the only one.
        /// </summary>
        public static StringNaturalComparer Instance { get; } = new StringNaturalComparer();

        public int Compare(string a, string b)
        {
            return StrCmpLogicalW(a, b);
        }

        public static IEnumerable<string> SortStrings(IEnumerable<string> aStrings)
        {
            // The input is copied into a new list and that copy is sorted, so the caller's
            // sequence is left untouched.
            var myStringList = aStrings.ToList();
            myStringList.Sort(Instance);
            return myStringList;
        }
    }
}
