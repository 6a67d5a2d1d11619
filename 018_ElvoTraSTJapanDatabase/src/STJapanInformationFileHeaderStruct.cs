/*
 * Parses the 16-byte header at the start of an information store file. It holds an 8-byte ASCII
 * file identification, a 32-bit version at offset 8 and the count of information blocks at offset
 * 12, read in the platform's byte order. ReadFromStream checks the stream, seeks to its start and
 * hands the raw bytes to the private constructor, which checks their length and splits them.
 */
using System;
using System.IO;
using System.Text;

namespace ElvoTra.STJapanDatabase
{
    /// <summary>
    /// Header of a Information Store File
    /// </summary>
    public struct STJapanInformationFileHeaderStruct
    {
        #region Fields
        private static readonly int HeaderStructureSize = 16;
        private readonly byte[] __FileIdBuffer;
        public readonly uint Version;
        public readonly uint NumberOfInformationBlocksInFile;
        #endregion Fields

        #region Construction
        public static STJapanInformationFileHeaderStruct ReadFromStream(Stream aPeakTableStream)
        {
            if (aPeakTableStream == null || !aPeakTableStream.CanSeek)
            {
                throw new ArgumentException();
            }

            if (aPeakTableStream.Length < HeaderStructureSize)
            {
                throw new ArgumentException();
            }

            aPeakTableStream.Seek(0, SeekOrigin.Begin);

            byte[] headerData = new byte[HeaderStructureSize];

            // A single Read that returns fewer than 16 bytes raises a plain System.Exception.
            if (aPeakTableStream.Read(headerData, 0, HeaderStructureSize) != HeaderStructureSize)
            {
                throw new System.Exception("Header Data not read completely");
            }

            return new STJapanInformationFileHeaderStruct(headerData);
        }

        private STJapanInformationFileHeaderStruct(byte[] aHeaderBuffer)
        {
            if (aHeaderBuffer.Length != HeaderStructureSize)
            {
                throw new ArgumentException();
            }

            // The identification bytes go into their own 8-byte array, which FileIdentification
            // later decodes.
            __FileIdBuffer = new byte[8];
            Array.ConstrainedCopy(aHeaderBuffer, 0, __FileIdBuffer, 0, __FileIdBuffer.Length);

            Version = BitConverter.ToUInt32(aHeaderBuffer, 8);
            NumberOfInformationBlocksInFile = BitConverter.ToUInt32(aHeaderBuffer, 12);
        }
        #endregion Construction

        #region Interface
        public string FileIdentification { get { return Encoding.ASCII.GetString(__FileIdBuffer); } }
        #endregion Interface
    }
}
