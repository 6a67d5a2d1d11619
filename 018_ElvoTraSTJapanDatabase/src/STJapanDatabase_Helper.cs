using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.STJapanDatabase
{
    /// <summary>
    /// Comments from ST Japan
    /// for parsing of library membership: 
    /// All high (1) bits are listed after each other. Then bit 1-7 are interpreted as their own bits. Every 
    /// higher set will then be a set of __psto_high_bits then bit 1-7 etc
    /// The PStoHighBits - function in the decrypt library may be useful here
    /// </summary>
    public static class STJapanDatabase_Helper
    {
        /// <summary>
        /// Unreliable bug fixing...but seems to work
        /// </summary>
        public static readonly bool InvertLibraryMembershipBytes = true;

        /// <summary>
        /// Copies aCount bytes starting at aOffset; aCount must be at least 8 or ToUInt64 throws,
        /// and extra bytes beyond 8 are ignored.
        /// </summary>
        public static ulong GetLibraryMembershipBitmask(Byte[] aByteArray, int aOffset, int aCount)
        {
            Byte[] ByteArray = new Byte[aCount];
            Array.ConstrainedCopy(aByteArray, aOffset, ByteArray, 0, aCount);

            // With inversion on, the bytes are reversed before conversion. Example: bytes 01 00 00
            // 00 00 00 00 00 give 0x0100000000000000 instead of 1.
            if (!InvertLibraryMembershipBytes)
                return BitConverter.ToUInt64(ByteArray, 0);
            else
            {
                //Invert byte array
                return BitConverter.ToUInt64(Enumerable.Reverse(ByteArray).ToArray(), 0);
            }
        }

        /// <summary>
        /// Reads until aCount bytes are in aBuffer or the stream ends; a single Read may return
        /// fewer bytes than asked for.
        /// </summary>
        internal static void ReadFully(Stream aStream, byte[] aBuffer, int aCount)
        {
            int total = 0;
            while (total < aCount)
            {
                int read = aStream.Read(aBuffer, total, aCount - total);
                if (read <= 0) { break; }
                total += read;
            }
        }

        static public Guid GetGuidFromString(string aString)
        {
            // The same string always gives the same Guid, since the 16-byte MD5 hash fills the
            // Guid exactly; ids therefore stay stable across runs.
            return new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(aString)));
        }

        /// <summary>
        /// </summary>
        /// <param name="DatabaseFileName">currently the whole file path is used to generate the Database ID</param>
        /// <param name="aSpecInfo"></param>
        /// <returns></returns>
        static public DatabaseIdentifier GetDBID_FromSpectrumInformation(string DatabaseFileName, STJapanSpectrumInformation aSpecInfo)
        {
            try
            {
                // A missing key throws; the catch below replaces that with a general exception and
                // drops the original one.
                string ID_1 = aSpecInfo.InformationDict["ST_JAPAN_ID_1"];
                string ID_2 = aSpecInfo.InformationDict["ST_JAPAN_ID_2"];

                // The "SPECTRUM" prefix keeps spectrum ids apart from sample ids built from the
                // same two values.
                string SpectrumString = String.Join("|", new[] { "SPECTRUM", ID_1, ID_2 });
                string SampleString = String.Join("|", new[] { ID_1, ID_2 });

                return new DatabaseIdentifier()
                {
                    DatabaseID = GetGuidFromString(DatabaseFileName), //HashFunction here since Database File it not allowed to be overwritten by user;
                    SpectrumID = GetGuidFromString(SpectrumString),   //ST Japan Ids cannot be used directly since they are no GUIDS but only UInt32's
                    SampleID = GetGuidFromString(SampleString)        //ST Japan Ids cannot be used directly since they are no GUIDS but only UInt32's
                };
            }
            catch
            {
                throw new Exception("Spectrum Information does not contain neccessary Information");
            }
        }
    }
}
