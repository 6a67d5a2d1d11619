/*
 * Reads one chemical-structure record from a seekable store stream at an absolute offset. The
 * record starts with a 16-byte header: its first 8 bytes give the library-membership bitmask and
 * its last 4 give the payload length. That many raw structure bytes follow, and they are kept and
 * exposed as a read-only byte collection.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ElvoTra.STJapanDatabase
{
    public struct STJapanChemicalStructure
    {
        #region Fields
        //offset from start of header struct
        private static readonly int StructureHeaderSize = 16;

        public readonly ulong MemberOfLibraryBitmask;

        private readonly List<byte> __molstructure;
        #endregion Fields

        #region Construction
        public static STJapanChemicalStructure ReadFromStreamAtOffset(Stream aChemicalStructureStream, uint aOffset)
        {
            if (aChemicalStructureStream == null || !aChemicalStructureStream.CanSeek)
            {
                throw new ArgumentException();
            }

            // aOffset is counted from the start of the stream, not from its current position.
            aChemicalStructureStream.Seek(aOffset, SeekOrigin.Begin);
            byte[] structureHeader = new byte[StructureHeaderSize];
            STJapanDatabase_Helper.ReadFully(aChemicalStructureStream, structureHeader, StructureHeaderSize);

            ulong bitmask = STJapanDatabase_Helper.GetLibraryMembershipBitmask(structureHeader, 0, 8);
            BitConverter.ToUInt32(structureHeader, 8);
            uint numberOfBytes = BitConverter.ToUInt32(structureHeader, 12);

            // The int.MaxValue bound keeps the (int) cast below in range. The remaining-bytes
            // bound stops a corrupt length such as 0xFFFFFFF0 from allocating a huge array.
            if (numberOfBytes > int.MaxValue || numberOfBytes > aChemicalStructureStream.Length - aChemicalStructureStream.Position)
            {
                throw new InvalidDataException("Chemical structure size exceeds the available data");
            }

            byte[] structureBytes = new byte[numberOfBytes];
            STJapanDatabase_Helper.ReadFully(aChemicalStructureStream, structureBytes, (int)numberOfBytes);

            return new STJapanChemicalStructure(bitmask, structureBytes);
        }

        private STJapanChemicalStructure(ulong aBitmask, byte[] aStructure)
        {
            MemberOfLibraryBitmask = aBitmask;
            __molstructure = new List<byte>(aStructure);
        }
        #endregion Construction

        #region Interface
        public IReadOnlyCollection<byte> MolStructure { get { return __molstructure.AsReadOnly(); } }
        #endregion Interface
    }
}
