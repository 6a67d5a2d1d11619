/*
 * Reads a slice of fixed-size numeric or boolean values from a byte range of a stream and returns
 * them as floats. The constructor fixes the range and derives the byte size per value from the
 * field kind. Load turns a value offset and count into a byte window, checks it, reads it via
 * StreamHelper and passes the bytes to convertToFloat, which picks the element type from the same
 * kind.
 */
using System;
using System.IO;
using System.Linq;
using ElvoTra.Base.Persistence.WipFileWriter;
using static ElvoTra.Base.Persistence.WipFileReader.TagInfo;

namespace ElvoTra.Base.Persistence.WipFileReader
{
    public class WIPFloatDataLoader
    {
        private readonly Stream stream;
        private readonly long dataStreamOffset;
        private readonly long dataLengthBytes;
        private readonly TDataFieldKind valueKind;
        private readonly int valueSize;

        internal WIPFloatDataLoader(StreamAndRange aStreamAndRange, TDataFieldKind aValueKind)
        {
            this.stream = aStreamAndRange.Stream;
            this.dataStreamOffset = aStreamAndRange.Offset;
            this.dataLengthBytes = aStreamAndRange.Length;
            // The range must fit in the stream, so Load only has to check against the range end.
            if (dataStreamOffset + dataLengthBytes > stream.Length)
            {
                throw new ArgumentException("startPos + length > stream.length");
            }
            this.valueKind = aValueKind;
            // valueSize drives all byte arithmetic in Load and must equal the element size of the
            // array that convertToFloat fills for this kind.
            this.valueSize = TDataField.DataFieldKindToSize(aValueKind);
        }

        public float[] Load(long aOffsetPixel, int aNumPixels)
        {
            // For a 2-byte kind, value 100 with 5 values starts 200 bytes into the range and reads
            // 10 bytes.
            long startPos = dataStreamOffset + aOffsetPixel * valueSize;
            int count = aNumPixels * valueSize;
            if (startPos + count > dataStreamOffset + dataLengthBytes)
            {
                throw new ArgumentException("Index is out of range");
            }
            var buffer = StreamHelper.ReadStreamPart(stream, startPos, count, null);
            return this.convertToFloat(aNumPixels, count, buffer);
        }

        private float[] convertToFloat(int aNumPixels, int aBytesToRead, byte[] aBuffer)
        {
            if (valueKind == TDataFieldKind.dfkBoolean)
            {
                var temp = new bool[aNumPixels];
                // BlockCopy reinterprets the raw bytes as the element type in the machine's byte
                // order, with no value conversion.
                Buffer.BlockCopy(aBuffer, 0, temp, 0, aBytesToRead);
                // True becomes 1.0 and false becomes 0.0.
                return temp.Select(x => (x == true) ? 1.0f : 0.0f).ToArray();
            }
            if (valueKind == TDataFieldKind.dfkFloat)
            {
                var temp = new float[aNumPixels];
                Buffer.BlockCopy(aBuffer, 0, temp, 0, aBytesToRead);
                return temp;
            }
            if (valueKind == TDataFieldKind.dfkInt)
            {
                var temp = new int[aNumPixels];
                Buffer.BlockCopy(aBuffer, 0, temp, 0, aBytesToRead);
                return temp.Select(x => (float)x).ToArray();
            }
            if (valueKind == TDataFieldKind.dfkSmallInt)
            {
                var temp = new short[aNumPixels];
                Buffer.BlockCopy(aBuffer, 0, temp, 0, aBytesToRead);
                return temp.Select(x => (float)x).ToArray();
            }
            if (valueKind == TDataFieldKind.dfkWord)
            {
                var temp = new ushort[aNumPixels];
                Buffer.BlockCopy(aBuffer, 0, temp, 0, aBytesToRead);
                return temp.Select(x => (float)x).ToArray();
            }
            // Any other kind throws here, after its bytes have already been read.
            throw new Exception("Case Not Implemented");
        }
    }
}
