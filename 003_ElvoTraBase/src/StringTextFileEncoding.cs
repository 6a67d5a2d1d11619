/*
 * Reads a whole text file and returns it as a .NET string with no leading byte order mark.
 * getTextEncoding classifies the bytes in a fixed order: byte order marks first, then a pattern
 * around a leading 3C byte, then a UTF-8 validity scan built from isUtf8 and getUtf8MultibyteRank,
 * and finally Encoding.Default. The chosen encoding is then used to convert the raw bytes to
 * UTF-16 before decoding.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace ElvoTra.Base {
    public static class StringTextFileEncoding
    {
        public static string GetTextFileContentAsUnicode(string aFileName)
        {
            // Loading every byte lets the UTF-8 scan check the full content rather than just a
            // header.
            var file = File.ReadAllBytes(aFileName);
            var currentEncoding = file.getTextEncoding();
            // A byte order mark in the source survives the conversion as the character U+FEFF,
            // which the next line removes.
            var text = Encoding.Unicode.GetString(Encoding.Convert(currentEncoding, Encoding.Unicode, file));
            // Only one leading U+FEFF is dropped, and the length test keeps an empty file from
            // indexing past the end.
            return text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
        }

        /// <summary>
        /// Validates the range, then tests patterns from most to least specific. The order matters
        /// because FF FE 00 00 also begins with the UTF-16 little-endian mark FF FE, so the UTF-32
        /// test must run before the UTF-16 test.
        /// </summary>
        static Encoding getTextEncoding(this byte[] bytes, int offset = 0, int? length = null)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");

            // A null length means the whole buffer, so with the default offset of 0 the range
            // checks below pass.
            length ??= bytes.Length;     
            if (offset < 0 || offset > bytes.Length)
                throw new ArgumentOutOfRangeException("offset", "Offset is out of range.");
            if (length < 0 || length > bytes.Length)
                throw new ArgumentOutOfRangeException("length", "Length is out of range.");
            if (offset + length > bytes.Length)
                throw new ArgumentOutOfRangeException("offset", "The specified range is outside of the specified buffer.");

            // Dectect UTF-7, UTF-32 & UTF-32BE

            if (length >= 4)
            {
                var b0 = bytes[offset];
                var b1 = bytes[offset + 1];
                var b2 = bytes[offset + 2];
                var b3 = bytes[offset + 3];

                // Matches the UTF-7 byte order mark, whose fourth byte may take any of four
                // values.
                if (b0 == 0x2b && b1 == 0x2f && b2 == 0x76 && (b3 == 0x38 || b3 == 0x39 || b3 == 0x2b || b3 == 0x2f))
                    return Encoding.UTF7;
                if (b0 == 0xff && b1 == 0xfe && b2 == 0x00 && b3 == 0x00)
                    return Encoding.UTF32;
                // 00 00 FE FF, the UTF-32 big-endian mark, raises NotSupportedException instead of
                // returning an encoding.
                if (b3 == 0xff && b2 == 0xfe && b1 == 0x00 && b0 == 0x00)
                    throw new NotSupportedException("The byte order mark specifies UTF-32 in big endian order, which is not supported by .NET.");
            }

            // A file starting FF FE 00 00 never reaches this block, because the UTF-32 test above
            // has already returned.
            if (length >= 3)
            {
                var b0 = bytes[offset];
                var b1 = bytes[offset + 1];
                var b2 = bytes[offset + 2];

                if (b0 == 0xff && b1 == 0xfe)
                { return Encoding.Unicode; }

                if (b0 == 0xfe && b1 == 0xff)
                    return Encoding.BigEndianUnicode;

                if (b0 == 0xef && b1 == 0xbb && b2 == 0xbf)
                    return Encoding.UTF8;
            }

            // Without a byte order mark, a leading 3C byte picks the encoding from its neighbour:
            // 3C 00 gives UTF-16 little-endian and 3C with any other byte gives UTF-8. 00 3C gives
            // UTF-16 big-endian.
            if (length > 1)
            {
                if (bytes[offset] == 0x3c)
                {
                    if (bytes[offset + 1] == 0)
                    { return Encoding.Unicode; }
                    else
                    { return Encoding.UTF8; }
                }
                if ((bytes[offset] == 0) && (bytes[offset + 1] == 0x3c))
                    return Encoding.BigEndianUnicode;
            }

            // No offset is passed, so the scan covers the entire buffer from index 0. An empty
            // buffer also lands here and counts as valid UTF-8.
            if (isUtf8(bytes, length: (int?)null))
                return Encoding.UTF8;

            // Reached only when some byte run fails the lead and continuation rules, for example a
            // lone E9 byte followed by an ASCII byte.
            return Encoding.Default;
        }

        /// <summary>
        /// Byte count of one UTF-8 sequence. None (0) marks an invalid start, and isUtf8 uses the
        /// numeric value directly as its step length.
        /// </summary>
        private enum MultibyteRank
        {
            None = 0,
            One = 1,
            Two = 2,
            Three = 3,
            Four = 4,
        }

        /*
         * http://en.wikipedia.org/wiki/UTF-8
         * 
         * UCS-4 Range (hex.)   UTF-8 Octet Sequence (binary)
         * 0000 0000-0000 007F  0xxxxxxx
         * 0000 0080-0000 07FF  110xxxxx 10xxxxxx
         * 0000 0800-0000 FFFF  1110xxxx 10xxxxxx 10xxxxxx
         * 0001 0000-001F FFFF  11110xxx 10xxxxxx 10xxxxxx 10xxxxxx
         * 
         */

        /// <summary>
        /// Determines whether the specified byte array is valid UTF-8.
        /// </summary>
        private static bool isUtf8(this byte[] bytes, int offset = 0, int? length = null)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");

            // Here a null length means the rest of the buffer after offset, unlike
            // getTextEncoding, where it means the full buffer length.
            length ??= bytes.Length - offset;
            if (offset < 0 || offset > bytes.Length)
                throw new ArgumentOutOfRangeException("offset", "Offset is out of range.");
            if (length < 0)
                throw new ArgumentOutOfRangeException("length");
            if (offset + length > bytes.Length)
                throw new ArgumentOutOfRangeException("offset", "The specified range is outside of the specified buffer.");

            var bytesLeft = (int)length;

            // Walks one sequence at a time, asking for the rank of at most four bytes so that a
            // sequence near the end is never read past the range. Example: C3 A9 41 gives Two (a
            // two-byte lead plus a continuation), then One for 41, so the result is true.
            while (bytesLeft > 0) {
                var rank = getUtf8MultibyteRank(bytes, offset, Math.Min(4, bytesLeft));
                if (rank == 0) return false;    // Invalid length

                var bl = (int)rank;
                // Advancing both counters by the rank keeps them in step, so the loop ends exactly
                // at the end of the range.
                offset += bl;
                bytesLeft -= bl;
            }

            return true;
        }

        /// <summary>
        /// Gets the number of bytes in a UTF-8 multibyte group.
        /// </summary>
        static MultibyteRank getUtf8MultibyteRank(this byte[] bytes, int offset = 0, int length = 4/*4(max), 3, 2 or 1*/)
        {
            if (bytes == null) throw new ArgumentNullException("bytes");
            if (offset < 0 || offset > bytes.Length) throw new ArgumentOutOfRangeException("offset", "Offset is out of range.");
            if (length < 0 || length > 4) throw new ArgumentOutOfRangeException("length", "Only values 1-4 are valid.");
            if (offset + length > bytes.Length) throw new ArgumentOutOfRangeException("offset", "The specified range is outside of the specified buffer.");

            // The else-if chain picks one branch from the lead byte, provided enough bytes remain.
            // If the continuation bytes fail, or a lead needs more bytes than length allows (F0
            // with only three left), control drops to the ASCII test. That test rejects any byte
            // of 80 or above, giving None.
            if (length > 3 && isLead4(bytes[offset]))
            {
                // 4-byte
                if (isExtendedByte(bytes[offset + 1]) &&
                    isExtendedByte(bytes[offset + 2]) &&
                    isExtendedByte(bytes[offset + 3]
                    ))
                    return MultibyteRank.Four;
            }
            else if (length > 2 && isLead3(bytes[offset]))
            {
                // 3-byte
                if (isExtendedByte(bytes[offset + 1]) &&
                    isExtendedByte(bytes[offset + 2])
                 ) return MultibyteRank.Three;
            }
            else if (length > 1 && isLead2(bytes[offset]))
            {
                // 2-byte
                if (isExtendedByte(bytes[offset + 1]
                 )) return MultibyteRank.Two;
            }

            // Is the byte ASCII?
            if (bytes[offset] < 0x80) return MultibyteRank.One;

            return 0;       // Invalid
        }

        /// <summary>
        /// Lead bytes by bit pattern, matching the table above: F0–F7 is 11110xxx, E0–EF is
        /// 1110xxxx and C0–DF is 110xxxxx.
        /// </summary>
        private static bool isLead4(byte b) { return b >= 0xf0 && b < 0xf8; }
        private static bool isLead3(byte b) { return b >= 0xe0 && b < 0xf0; }
        private static bool isLead2(byte b) { return b >= 0xc0 && b < 0xe0; }

        /// <summary>
        /// Continuation bytes are 80–BF, the 10xxxxxx pattern.
        /// </summary>
        private static bool isExtendedByte(byte b) { return b > 0x7f && b < 0xc0; }
    }
}
