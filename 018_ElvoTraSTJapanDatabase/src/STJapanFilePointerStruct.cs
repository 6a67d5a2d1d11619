using System;
using System.Runtime.InteropServices;

namespace ElvoTra.STJapanDatabase
{
    /// <summary>
    /// Pack 1 keeps the marshalled size at 24 bytes, 8 for the mask and four 4-byte pointers, which
    /// FromBytes requires as the input length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct STJapanFilePointerStruct
    {
        public static STJapanFilePointerStruct FromBytes(Byte[] aByteArray)
        {
            if (aByteArray == null || aByteArray.Length != Marshal.SizeOf(typeof(STJapanFilePointerStruct)))
                throw new ArgumentException();

            // The mask goes through the helper and so follows its byte inversion; the four
            // pointers are read little-endian at offsets 8, 12, 16 and 20.
            return new STJapanFilePointerStruct(STJapanDatabase_Helper.GetLibraryMembershipBitmask(aByteArray, 0, 8),
                              BitConverter.ToUInt32(aByteArray, 8),                            
                              BitConverter.ToUInt32(aByteArray, 12),
                              BitConverter.ToUInt32(aByteArray, 16),
                              BitConverter.ToUInt32(aByteArray, 20));        
        }


        /// <summary>
        /// 64 bit bitmask that defines to which library this spectrum belongs to
        /// </summary>
        public readonly UInt64 MemberOfLibraryBitMask;


        /// <summary>
        /// File position of spectrum with this hit list entry, offset with start of main file
        /// Points to -> Xdata/Ydata
        /// </summary>
        public readonly UInt32 FilePointerToSpectrum;


        /// <summary>
        /// File position of peak table with this hit list entry, offset with start of main file
        /// </summary>
        public readonly UInt32 FilePointerToPeakTable;

        /// <summary>
        /// File position of spectrum information with this hit list entry, offset with start of main file
        /// </summary>
        public readonly UInt32 FilePointerToSpectrumInfo;

        /// <summary>
        /// File position of chemical structure with this hit list entry, offset with start of main file
        /// </summary>
        public readonly UInt32 FilePointerToChemicalStructure;

        private STJapanFilePointerStruct(UInt64 bitMask, UInt32 fp_Spectrum, UInt32 fp_PeakTable, UInt32 fp_SpecInfo, UInt32 fp_ChemStruct)
        {
            MemberOfLibraryBitMask = bitMask;
            FilePointerToSpectrum = fp_Spectrum;
            FilePointerToPeakTable = fp_PeakTable;
            FilePointerToSpectrumInfo = fp_SpecInfo;
            FilePointerToChemicalStructure = fp_ChemStruct;
        }
    }
}
