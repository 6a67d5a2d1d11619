/*
 * Reads one spectrum from a seekable store stream at an absolute offset and trims it. A 24-byte
 * header holds the 8-byte library-membership bitmask, then four 4-byte values: the excitation
 * wavelength, the first x, the x step and the count of y values. That many floats follow.
 * Non-positive values at both ends are dropped, and FirstX is moved forward so the remaining
 * values keep their x positions.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ElvoTra.STJapanDatabase
{
    /// <summary>
    /// Single Spectrum Struct für Spectrum Store File
    /// </summary>
    public struct STJapanSpectrumStruct
    {
        #region Fields
        //offset from start of header struct
        private static readonly int StructureHeaderSize = 24;

        public readonly ulong MemberOfLibraryBitMask;
        public readonly float ExcitationWavelength;
        public readonly float FirstX;
        public readonly float StepX;

        private readonly List<float> __yValues;
        #endregion Fields

        #region Construction
        public static STJapanSpectrumStruct ReadFromStreamAtOffset(Stream aSpectrumStream, uint aOffset)
        {
            if (aSpectrumStream == null || !aSpectrumStream.CanSeek)
            {
                throw new ArgumentException();
            }

            aSpectrumStream.Seek(aOffset, SeekOrigin.Begin);
            byte[] structureHeader = new byte[StructureHeaderSize];
            STJapanDatabase_Helper.ReadFully(aSpectrumStream, structureHeader, StructureHeaderSize);

            ulong bitmask = STJapanDatabase_Helper.GetLibraryMembershipBitmask(structureHeader, 0, 8);
            float excitationWavelength = BitConverter.ToSingle(structureHeader, 8);
            float firstX = BitConverter.ToSingle(structureHeader, 12);
            float stepX = BitConverter.ToSingle(structureHeader, 16);
            uint nrOfValues = BitConverter.ToUInt32(structureHeader, 20);

            // The length is computed as a long so 4 * nrOfValues cannot wrap, and the checks that
            // follow keep the int casts below in range.
            long dataLength = 4L * nrOfValues;
            if (dataLength > int.MaxValue || dataLength > aSpectrumStream.Length - aSpectrumStream.Position)
            {
                throw new InvalidDataException("Number of spectrum values exceeds the available data");
            }

            byte[] data = new byte[4 * nrOfValues];
            STJapanDatabase_Helper.ReadFully(aSpectrumStream, data, 4 * (int)nrOfValues);

            // If no value is positive, firstNonZeroValueIdx stays null and lastNonZeroValueIdx
            // stays 0, so neither cut runs and the spectrum is returned whole.
            int? firstNonZeroValueIdx = null;
            int lastNonZeroValueIdx = 0;

            List<float> yVals = new List<float>((int)nrOfValues);

            for (int i = 0; i < nrOfValues; i++)
            {
                float yVal = BitConverter.ToSingle(data, i * 4);
                yVals.Add(yVal);

                // Only values above zero count as non-zero, so negative values are treated like
                // zeros when finding the ends.
                if (yVal > 0.0f)
                {
                    if (!firstNonZeroValueIdx.HasValue) { firstNonZeroValueIdx = i; }
                    lastNonZeroValueIdx = i;
                }
            }

            // The trailing values are cut first, so the leading index found above still points at
            // the same element when the front is cut.
            if (lastNonZeroValueIdx > 0 && (lastNonZeroValueIdx + 1) < yVals.Count)
            {
                yVals.RemoveRange(lastNonZeroValueIdx + 1, yVals.Count - lastNonZeroValueIdx - 1);
            }

            // Example: values 0,0,5,3,0 with FirstX 100 and StepX 2 give first index 2 and last
            // index 3. The tail cut leaves 0,0,5,3, the front cut leaves 5,3, and FirstX becomes
            // 104.
            if (firstNonZeroValueIdx.HasValue && firstNonZeroValueIdx.Value > 0)
            {
                yVals.RemoveRange(0, firstNonZeroValueIdx.Value);
                firstX = firstX + (firstNonZeroValueIdx.Value * stepX);
            }

            return new STJapanSpectrumStruct(bitmask, excitationWavelength, firstX, stepX, yVals);
        }

        private STJapanSpectrumStruct(ulong aBitmask, float aWavelength, float aFirstX, float aStepX, List<float> aYValues)
        {
            MemberOfLibraryBitMask = aBitmask;
            ExcitationWavelength = aWavelength;
            FirstX = aFirstX;
            StepX = aStepX;

            __yValues = new List<float>(aYValues);
        }

        #endregion Construction

        #region Interface
        public uint NumberOfDataPoints { get { return (uint)__yValues.Count; } }
        public IReadOnlyList<float> YValues { get { return __yValues.AsReadOnly(); } }
        #endregion Interface
    }
}
