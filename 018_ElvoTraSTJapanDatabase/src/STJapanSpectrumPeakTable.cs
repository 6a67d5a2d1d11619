/*
 * Reads one peak table from a seekable store stream at an absolute offset. A 12-byte header holds
 * the 8-byte library-membership bitmask and a 32-bit peak count. That many 8-byte
 * STJapanSpectrumPeakInfo entries follow and are decoded one by one into a list, exposed read-only
 * through PeakTable, with NrOfPeaks as its length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace ElvoTra.STJapanDatabase
{
    public struct STJapanSpectrumPeakTable
    {
        #region Fields
        //offset from start of header struct
        private static readonly int StructureHeaderSize = 12;

        public readonly ulong MemberOfLibraryBitMask;

        private readonly List<STJapanSpectrumPeakInfo> __peakTable;
        #endregion Fields

        #region Construction
        public static STJapanSpectrumPeakTable ReadFromStreamAtOffset(Stream aPeakTableStream, uint aOffset)
        {
            if (aPeakTableStream == null || !aPeakTableStream.CanSeek)
            {
                throw new ArgumentException();
            }

            aPeakTableStream.Seek(aOffset, SeekOrigin.Begin);
            byte[] structureHeader = new byte[StructureHeaderSize];
            STJapanDatabase_Helper.ReadFully(aPeakTableStream, structureHeader, StructureHeaderSize);

            ulong bitmask = STJapanDatabase_Helper.GetLibraryMembershipBitmask(structureHeader, 0, 8);
            uint nrOfPeaks = BitConverter.ToUInt32(structureHeader, 8);

            // The product is formed as a long, so a large count cannot wrap before the checks; for
            // 3 peaks it is 24 bytes.
            long dataLength = (long)nrOfPeaks * Marshal.SizeOf(typeof(STJapanSpectrumPeakInfo));
            // Any count that passes both bounds, int.MaxValue and the bytes left after the header,
            // keeps the allocation and the (int) casts below in range.
            if (dataLength > int.MaxValue || dataLength > aPeakTableStream.Length - aPeakTableStream.Position)
            {
                throw new InvalidDataException("Number of peaks exceeds the available data");
            }

            byte[] data = new byte[nrOfPeaks * Marshal.SizeOf(typeof(STJapanSpectrumPeakInfo))];
            STJapanDatabase_Helper.ReadFully(aPeakTableStream, data, (int)nrOfPeaks * Marshal.SizeOf(typeof(STJapanSpectrumPeakInfo)));

            var peakInfos = new List<STJapanSpectrumPeakInfo>((int)nrOfPeaks);

            for (uint i = 0; i < nrOfPeaks; i++)
            {
                // Entry i starts at i * 8, so 3 peaks are read at offsets 0, 8 and 16.
                peakInfos.Add(STJapanSpectrumPeakInfo.FromBytes(data, (int)i * Marshal.SizeOf(typeof(STJapanSpectrumPeakInfo))));
            }

            return new STJapanSpectrumPeakTable(bitmask, peakInfos);
        }

        private STJapanSpectrumPeakTable(ulong aBitmask, List<STJapanSpectrumPeakInfo> peakInfos)
        {
            MemberOfLibraryBitMask = aBitmask;
            __peakTable = new List<STJapanSpectrumPeakInfo>(peakInfos);
        }
        #endregion Construction

        #region Interface
        public uint NrOfPeaks { get { return (uint)__peakTable.Count; } }
        public IReadOnlyList<STJapanSpectrumPeakInfo> PeakTable { get { return __peakTable.AsReadOnly(); } }
        #endregion Interface
    }
}
