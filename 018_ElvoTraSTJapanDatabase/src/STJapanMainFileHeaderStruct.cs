using System;
using System.IO;
using System.Text;

namespace ElvoTra.STJapanDatabase
{
    public struct STJapanMainFileHeaderStruct
    {
        /// <summary>
        /// 8 + 4 + 80 + 80 + 3 × 4 = 184 bytes; the constructor's offsets must add up to this.
        /// </summary>
        public static readonly int HeaderStructureSize = 184;

        readonly Byte[] __FileIdBuffer;
        public readonly UInt32 Version;

        readonly Byte[] __DescriptionBuffer;
        readonly Byte[] __CopyrightBuffer;

        public readonly STJapanXUnit SpectralData_XUnit;
        public readonly STJapanYUnit SpectralData_YUnit;

        public readonly UInt32 TotalNumberOfDatasetsInLibrary;

        public static STJapanMainFileHeaderStruct ReadFromStream(Stream aMainFileStream)
        {
            if (aMainFileStream == null || aMainFileStream.CanSeek == false)
                throw new ArgumentException();

            if( aMainFileStream.Length < HeaderStructureSize)
                throw new ArgumentException(); 

            aMainFileStream.Seek(0, SeekOrigin.Begin);
            Byte[] ReadBuffer = new Byte[HeaderStructureSize];

            // One Read call must return all 184 bytes, otherwise this throws; afterwards the
            // stream position is left at 184.
            if (aMainFileStream.Read(ReadBuffer, 0, HeaderStructureSize) != HeaderStructureSize)
                throw new System.Exception("Header Data not read completely");

            return new STJapanMainFileHeaderStruct(ReadBuffer);
        }

        private STJapanMainFileHeaderStruct(Byte[] aHeaderBuffer)
        {
            if (aHeaderBuffer.Length != HeaderStructureSize)
                throw new ArgumentException();

            __FileIdBuffer = new Byte[8];
            __DescriptionBuffer = new Byte[80];
            __CopyrightBuffer = new Byte[80];

            Array.ConstrainedCopy(aHeaderBuffer, 0, __FileIdBuffer, 0, __FileIdBuffer.Length);
            Version = BitConverter.ToUInt32(aHeaderBuffer, 8);

            Array.ConstrainedCopy(aHeaderBuffer, 12, __DescriptionBuffer, 0,__DescriptionBuffer.Length);
            Array.ConstrainedCopy(aHeaderBuffer, 92, __CopyrightBuffer, 0, __CopyrightBuffer.Length);

            // The Y unit comes before the X unit in the file, and the enum casts don't check that
            // the value is a defined member.
            SpectralData_YUnit = (STJapanYUnit)BitConverter.ToUInt32(aHeaderBuffer, 172);
            SpectralData_XUnit = (STJapanXUnit)BitConverter.ToUInt32(aHeaderBuffer, 176); 
            TotalNumberOfDatasetsInLibrary = BitConverter.ToUInt32(aHeaderBuffer, 180);
        }

        public string FileIdentification
        {
            get
            {
                return Encoding.ASCII.GetString(__FileIdBuffer);
            }
        }

        public string LibraryDescription
        {
            get
            {
                // ISO-8859-1 maps each byte to one character, so any padding bytes stay in the
                // 80-character result; nothing is trimmed.
                return Encoding.GetEncoding("ISO-8859-1").GetString(__DescriptionBuffer);
            }
        }

        public string LibraryCopyright
        {
            get
            {
                return Encoding.GetEncoding("ISO-8859-1").GetString(__CopyrightBuffer);
            }
        }
    }
}
