/*
 * Reads an exact byte range from a stream at an absolute position and raises TagFileReadException
 * with an optional context label when the range or the read comes up short. The stream's Position
 * is moved as a side effect.
 */
using System.IO;

namespace ElvoTra.Base.Persistence.WipFileReader
{
    internal static class StreamHelper
    {
        public static byte[] ReadStreamPart(Stream aStream, long aStreamPosition, int aLength, string aExceptionInfoOrNull = null)
        {
            var exceptionInfo = "";
            if (!string.IsNullOrWhiteSpace(aExceptionInfoOrNull))
            {
                exceptionInfo = " (" + aExceptionInfoOrNull + ")";
            }

            // Comparing against Length - aLength avoids overflowing position + length; e.g. Length
            // 100, position 96, length 8 gives 96 > 92 and is rejected.
            if (aLength < 0 || aStreamPosition < 0 || aStreamPosition > aStream.Length - aLength)
            {
                throw new TagFileReadException("ReadStream error" + exceptionInfo + ": invalid range, position \"" + aStreamPosition + "\", length \"" + aLength + "\"");
            }

            aStream.Position = aStreamPosition;
            var buffer = new byte[aLength];
            // A read that returns fewer bytes than asked is treated as an error rather than
            // retried.
            int readBytes = aStream.Read(buffer, 0, aLength);
            if (readBytes != aLength)
            {
                throw new TagFileReadException("ReadStream error" + exceptionInfo + ": read \"" + readBytes + "\" Bytes instead of \"" + aLength + "\"");
            }

            return buffer;
        }
    }
}
