/*
 * Reads a slice of 4-byte pixels from a fixed byte range of a stream and returns it packed as 3
 * bytes per pixel. The constructor fixes the range once, and each LoadRGB call checks its slice
 * against that range, reads only those bytes through StreamHelper, then drops every fourth byte.
 */
using System;
using System.IO;
using static ElvoTra.Base.Persistence.WipFileReader.TagInfo;

namespace ElvoTra.Base.Persistence.WipFileReader
{
    public class WIPBitmapDataLoader
    {
        private readonly Stream stream;
        private readonly long dataStreamOffset;
        private readonly long dataLengthBytes;

        public WIPBitmapDataLoader(StreamAndRange aStreamAndRange)
        {
            stream = aStreamAndRange.Stream;
            dataStreamOffset = aStreamAndRange.Offset;
            dataLengthBytes = aStreamAndRange.Length;
            // The whole range must lie inside the stream, so LoadRGB only has to check against the
            // range end.
            if (dataStreamOffset + dataLengthBytes > stream.Length) 
            {
                throw new ArgumentException("startPos + length > stream.length");
            }
        }

        public byte[] LoadRGB(long aOffsetImagePixels, int aNumImagePixels)
        {
            // Offset and count are in pixels, e.g. pixel 10 for 2 pixels starts 40 bytes into the
            // range and reads 8 bytes.
            long startPos = dataStreamOffset + aOffsetImagePixels * 4; // each pixel is 4 bytes
            int count = aNumImagePixels * 4; // number of Bytes to read
            if (startPos + count > dataStreamOffset + dataLengthBytes) 
            {
                throw new ArgumentException("Index is out of range");
            }
            byte[] bufferBGRA = StreamHelper.ReadStreamPart(stream, startPos, count, null);
            byte[] bufferRGB = new byte[aNumImagePixels * 3];
            // Bytes 0 to 2 of each pixel are copied in stored order and byte 3 is dropped, so 8
            // bytes read give 6 bytes returned.
            for (int i = 0; i < aNumImagePixels; i++)
            {
                var indexNew = i*3;
                var indexOld = i*4;
                bufferRGB[indexNew] = bufferBGRA[indexOld];
                bufferRGB[indexNew+1] = bufferBGRA[indexOld+1];
                bufferRGB[indexNew+2] = bufferBGRA[indexOld+2];
            }
            return bufferRGB;
        }
    }
}
