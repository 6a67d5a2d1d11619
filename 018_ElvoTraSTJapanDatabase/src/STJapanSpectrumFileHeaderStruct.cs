/*
 * Decodes the 16-byte header that opens a spectrum store file: an 8-byte ASCII identification,
 * then a 32-bit version at offset 8 and the number of spectra at offset 12, read in the platform's
 * byte order. ReadFromStream rejects null, non-seekable or too-short streams with
 * ArgumentException. It then seeks to the start and passes the bytes to the private constructor.
 */
using System;
using System.IO;
using System.Text;

namespace ElvoTra.STJapanDatabase
{
    /// <summary>
    /// Header of the Spectrum File
    /// </summary>
    public struct STJapanSpectrumFileHeaderStruct
    {
        #region Fields
        private static readonly int HeaderStructureSize = 16;
        private readonly byte[] __FileIdBuffer;
        public readonly uint Version;
        public readonly uint NumberOfSpectraInFile;
        #endregion Fields

        #region Construction
        public static STJapanSpectrumFileHeaderStruct ReadFromStream(Stream aSpectrumStream)
        {
            if (aSpectrumStream == null || !aSpectrumStream.CanSeek)
            {
                throw new ArgumentException();
            }

            if (aSpectrumStream.Length < HeaderStructureSize)
            {
                throw new ArgumentException();
            }

            aSpectrumStream.Seek(0, SeekOrigin.Begin);

            byte[] headerData = new byte[HeaderStructureSize];

            // After a full read the stream sits at offset 16; a short read raises a plain
            // System.Exception.
            if (aSpectrumStream.Read(headerData, 0, HeaderStructureSize) != HeaderStructureSize)
            {
                throw new System.Exception("Header Data not read completely");
            }

            return new STJapanSpectrumFileHeaderStruct(headerData);
        }

        private STJapanSpectrumFileHeaderStruct(byte[] aHeaderBuffer)
        {
            if (aHeaderBuffer.Length != HeaderStructureSize)
            {
                throw new ArgumentException();
            }

            __FileIdBuffer = new byte[8];
            Array.ConstrainedCopy(aHeaderBuffer, 0, __FileIdBuffer, 0, __FileIdBuffer.Length);

            Version = BitConverter.ToUInt32(aHeaderBuffer, 8);
            // For example, bytes 12 to 15 of 03 00 00 00 give 3 spectra on a little-endian
            // machine.
            NumberOfSpectraInFile = BitConverter.ToUInt32(aHeaderBuffer, 12);
        }
        #endregion Construction

        #region Interface
        public string FileIdentification { get { return Encoding.ASCII.GetString(__FileIdBuffer); } }
        #endregion Interface
    }
}
