/*
 * Holds one peak-table entry: a position and a height, each a 4-byte float. With sequential layout
 * and Pack = 1, Marshal.SizeOf gives 8 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace ElvoTra.STJapanDatabase
{
    /// <summary>
    /// entry in a peak table struct
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct STJapanSpectrumPeakInfo
    {
        public readonly float Position;
        public readonly float Height;

        public static STJapanSpectrumPeakInfo FromBytes(byte[] aByteArray, int aOffset)
        {
            if (aByteArray == null)
            {
                throw new ArgumentException();
            }

            // The entry must lie wholly inside the array, so for a 24-byte array the largest valid
            // offset is 16; Position is read at aOffset and Height at aOffset + 4.
            if (aOffset < 0 || aOffset > aByteArray.Length - Marshal.SizeOf(typeof(STJapanSpectrumPeakInfo)))
            {
                throw new ArgumentOutOfRangeException();
            }

            return new STJapanSpectrumPeakInfo(BitConverter.ToSingle(aByteArray, aOffset), BitConverter.ToSingle(aByteArray, aOffset + 4));
        }


        private STJapanSpectrumPeakInfo(float aPos, float aHeight)
        {
            Position = aPos;
            Height = aHeight;
        }
    }
}
