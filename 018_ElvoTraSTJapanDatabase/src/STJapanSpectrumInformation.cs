/*
 * Reads one spectrum information block from a seekable store stream at an absolute offset and
 * turns it into a read-only key/value dictionary. A 16-byte header supplies the library-membership
 * bitmask in its first 8 bytes and the payload length in its last 4. The payload is decoded as
 * UTF-8, and each line of the form Key=Value becomes one entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ElvoTra.STJapanDatabase
{
    public struct STJapanSpectrumInformation
    {
        #region Fields
        //offset from start of header struct
        private static readonly int StructureHeaderSize = 16;

        /// <summary>
        /// Multiline makes ^ and $ match at line boundaries. Keys are letters, digits or
        /// underscores, and lines without '=' or with an empty value do not match.
        /// </summary>
        private static readonly Regex Pattern = new Regex(@"^(?<Key>[a-zA-Z0-9_]+)=(?<Value>.+)$", RegexOptions.Multiline | RegexOptions.Compiled);

        public readonly ulong MemberOfLibraryBitMask;

        private readonly ReadOnlyDictionary<string, string> __infoDict;
        #endregion Fields

        #region Construction
        public static STJapanSpectrumInformation ReadFromStreamAtOffset(Stream aInfoStream, uint aOffset)
        {
            if (aInfoStream == null || !aInfoStream.CanSeek)
            {
                throw new ArgumentException();
            }

            aInfoStream.Seek(aOffset, SeekOrigin.Begin);
            byte[] structureHeader = new byte[StructureHeaderSize];
            STJapanDatabase_Helper.ReadFully(aInfoStream, structureHeader, StructureHeaderSize);

            ulong bitmask = STJapanDatabase_Helper.GetLibraryMembershipBitmask(structureHeader, 0, 8);
            BitConverter.ToUInt32(structureHeader, 8);
            uint numberOfBytes = BitConverter.ToUInt32(structureHeader, 12);

            // The int.MaxValue bound keeps the (int) cast in range, and the remaining-length bound
            // catches a corrupt length before anything is allocated.
            if (numberOfBytes > int.MaxValue || numberOfBytes > aInfoStream.Length - aInfoStream.Position)
            {
                throw new InvalidDataException("Information block size exceeds the available data");
            }

            byte[] infoBytes = new byte[numberOfBytes];
            STJapanDatabase_Helper.ReadFully(aInfoStream, infoBytes, (int)numberOfBytes);

            String infoString = Encoding.UTF8.GetString(infoBytes);

            Match match = Pattern.Match(infoString);

            Dictionary<string, string> extractedDict = new Dictionary<string, string>();

            while (match.Success)
            {
                string key = match.Groups["Key"].ToString();
                // Trim strips the '\r' that '.+' captures on CRLF lines, since $ matches only
                // before '\n'. For example, "Name=Foo\r\n" yields key Name and value Foo.
                string value = match.Groups["Value"].ToString().Trim();

                //escape special character set
                if (value.Contains("{") || value.Contains("}"))
                {
                    // Doubled braces are the escape form of .NET composite format strings, so a{b}
                    // becomes a{{b}} and prints literally through String.Format.
                    value = value.Replace("{", "{{");
                    value = value.Replace("}", "}}");
                }

                // Add throws ArgumentException if a key appears twice in one block.
                extractedDict.Add(key, value);
                match = match.NextMatch();
            }

            return new STJapanSpectrumInformation(bitmask, extractedDict);
        }

        private STJapanSpectrumInformation(ulong aBitmask, Dictionary<string, string> aInfoDict)
        {
            MemberOfLibraryBitMask = aBitmask;
            __infoDict = new ReadOnlyDictionary<string, string>(aInfoDict);
        }
        #endregion Construction

        #region Interface
        public IReadOnlyDictionary<string, string> InformationDict { get { return __infoDict; } }
        #endregion Interface
    }
}
