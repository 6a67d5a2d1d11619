/*
 * Parses binary SPC spectrum files with version byte 0x4B into ImportedSpectrum objects whose x
 * values are in nanometers. Import checks size and version and marshals the 512-byte main header.
 * Unless the header selects per-subfile x data, it builds one shared x axis, either from the first
 * and last x values or from an x block right after the header. It then walks the subfiles in
 * order: each is a 32-byte subheader, optional own x floats, then y values. A single byte offset
 * advances by exactly what each subfile consumed, and any structural problem raises
 * ElvoTraParseException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace ElvoTra.Base.Persistence.SpectrumImporter
{
    internal static class SPCImporter
    {
        /// <summary>
        /// Fixed sizes: data blocks start at byte 512, and each subheader occupies 32 bytes.
        /// </summary>
        private const int headerSize = 512;
        private const int subHeaderSize = 32;
        /// <summary>
        /// How a subfile stores its y values; this also sets the bytes per point (2 for Int16, 4
        /// otherwise) used to advance the offset.
        /// </summary>
        enum ValueType
        {
            Int16,
            Int32,
            Float
        }
        public static ImportedSpectrum[] Import(string aFileName)
        {
            // Read from the shared options; it is only needed to convert wavenumber axes to
            // nanometers.
            double excitationWavelength = SpectrumImportOptionsConfig.Instance.ExcitationWavelength;
            var fileBytes = File.ReadAllBytes(aFileName);
            string myCaption = Path.GetFileNameWithoutExtension(aFileName);

            throwIfTooSmall(fileBytes);
            throwIfWrongVersion(fileBytes[1]);

            SPCHeader header = readSPCHeader(fileBytes);

            SpectralUnit unit = getSpectralUnit(header.fxtype);
            SPCFlags flags = header.ftflgs;

            // TXVALS without TXYXYS means one explicit x array shared by all subfiles. TXYXYS
            // means each subfile carries its own x array, which readSpectrum reads later.
            bool hasXData = flags.HasFlag(SPCFlags.TXVALS);
            bool for2008Format = flags.HasFlag(SPCFlags.TXYXYS);
            bool hasArbitraryXData = hasXData && !for2008Format;

            int pStartBlock = headerSize;

            double[] globalXData = null;

            if (!for2008Format)//all y data have the same x data, so read it once
            {
                int sizeGraph = (int)header.fnpts;
                // At least 4 points are required. The following bounds check assumes 2 bytes per
                // point, the smallest y size; later reads check their own sizes.
                throwIfSpectrumTooSmall(sizeGraph);
                throwIfOutsideFile(fileBytes, headerSize, sizeGraph, sizeof(short), "Reading Spectrum");

                if (hasArbitraryXData)
                {
                    int pStartX = headerSize;
                    globalXData = readXData(fileBytes, pStartX, sizeGraph);
                    // Shared x values are 4-byte floats, so the first subheader follows them. For
                    // example, 1000 points put it at 512 + 4000 = 4512.
                    pStartBlock = pStartX + sizeGraph * 4;
                }
                else
                {
                    globalXData = calculateXDataFromFirstLast(header, sizeGraph);
                }

                globalXData = SpectralUnitConverter.ConvertToNM(globalXData, unit, excitationWavelength);
            }

            var res = new List<ImportedSpectrum>();
            var subFiles = header.fnsub;

            for (int i = 0; i < subFiles; i++)
            {
                SPCSubHeader subheader = readSPCSubHeader(fileBytes, pStartBlock);

                // A single subfile uses the header exponent; with several subfiles, each one uses
                // its own subheader exponent.
                byte exponent = header.fexp;
                if (subFiles > 1)
                    exponent = subheader.subexp;

                int? Exponent = null;


                // Exponent byte 128 leaves Exponent null, which getValueType turns into Float.
                // Other values are reinterpreted as signed, e.g. byte 0xFE gives -2.
                if (exponent != 128)
                {
                    Exponent = (sbyte)exponent; //converted to signed
                }


                var valueType = getValueType(Exponent, flags);

                pStartBlock += subHeaderSize;
                // The point count comes from the subheader in the per-subfile x format and from
                // the main header otherwise.
                int sizeGraph = (int)header.fnpts;
                if (for2008Format)
                {
                    sizeGraph = (int)subheader.subnpts;
                }

                // A 1-based suffix is added only when there are several subfiles, e.g. "sample 1"
                // and "sample 2".
                string myCaptionFile = myCaption;
                if (subFiles > 1)
                    myCaptionFile += " " + (i + 1).ToString();


                var spectrum = readSpectrum(pStartBlock, excitationWavelength, fileBytes, unit, myCaptionFile, Exponent, valueType, sizeGraph, globalXData);
                res.Add(spectrum);

                // In the per-subfile x format, readSpectrum read this subfile's x floats before
                // its y values, so the offset must skip them too.
                if (for2008Format)
                {
                    pStartBlock += sizeGraph * 4;
                }

                // The y step matches what readYData consumed. For example, 500 Int16 points take
                // 1000 bytes and 500 Int32 or float points take 2000 bytes.
                int ydataValueSize = valueType == ValueType.Int16 ? 2 : 4;

                pStartBlock += sizeGraph * ydataValueSize;
            }

            return res.ToArray();
        }

        private static void throwIfTooSmall(byte[] aArray)
        {
            if (aArray.Length < headerSize)
                throw new ElvoTraParseException("File is too small to read header." + "\nMake sure it is a SPC file in the new format");

        }
        private static void throwIfWrongVersion(byte aVersion)
        {
            if (aVersion != 0x4b) //0x4b is the new file version, LSB is first
                throw new ElvoTraParseException("Wrong SPC File Version: 0x" + aVersion.ToString("X") + ", expecting new version with fversn = 0x4B = LSB First");
        }
        /// <summary>
        /// Copies the first 512 bytes into a pinned array and marshals them into SPCHeader; the
        /// struct layout defines which byte each field comes from.
        /// </summary>
        private static SPCHeader readSPCHeader(byte[] aArray)
        {
            aArray = aArray.Take(headerSize).ToArray();


            GCHandle Hstruct = GCHandle.Alloc(aArray, GCHandleType.Pinned);
            var spcHeader = Marshal.PtrToStructure(Hstruct.AddrOfPinnedObject(), typeof(SPCHeader));
            if (spcHeader == null)
                throw new ElvoTraParseException("Could not read SPCHeader Struct" + "\nPlease make sure this is a correct SPC file");

            var header = (SPCHeader)spcHeader;
            Hstruct.Free();
            return header;
        }
        /// <summary>
        /// Bounds-checks 32 bytes at the given offset, then marshals that slice the same way as the
        /// main header.
        /// </summary>
        private static SPCSubHeader readSPCSubHeader(byte[] aArray, int aPStartData)
        {
            throwIfOutsideFile(aArray, aPStartData, subHeaderSize, 1, "Reading SPCSUBHeader");
            aArray = aArray.Skip(aPStartData).Take(subHeaderSize).ToArray();

            GCHandle Hstruct = GCHandle.Alloc(aArray, GCHandleType.Pinned);



            var spcHeader = Marshal.PtrToStructure(Hstruct.AddrOfPinnedObject(), typeof(SPCSubHeader));
            if (spcHeader == null)
                throw new ElvoTraParseException("Could not read SPCSUBHeader." + "\nPlease make sure this is a correct SPC file");

            var subHeader = (SPCSubHeader)spcHeader;
            Hstruct.Free();
            return subHeader;
        }
        /// <summary>
        /// Float data are copied bit for bit. Integer data are scaled by 2^exponent / 2^32 for
        /// Int32 or 2^exponent / 2^16 for Int16; e.g. Int16 value 16384 with exponent 1 gives 2 *
        /// 16384 / 65536 = 0.5. Integer types only arise with a non-null exponent, so .Value is
        /// set.
        /// </summary>
        private static float[] readYData(byte[] aArray, int? aExponent, ValueType aValueType, int aSizeGraph, int aPStartY)
        {
            //conversion of y-data depends on data format
            throwIfOutsideFile(aArray, aPStartY, aSizeGraph, aValueType == ValueType.Int16 ? sizeof(short) : sizeof(float), "Reading YData");
            var spectrumArray = new float[aSizeGraph];

            if (aValueType == ValueType.Float)
            {
                Buffer.BlockCopy(aArray, aPStartY, spectrumArray, 0, aSizeGraph * sizeof(float));
            }
            else
            {
                var exponent = Math.Pow(2, aExponent.Value);
                if (aValueType == ValueType.Int32)
                {
                    var intArray = new int[aSizeGraph];
                    Buffer.BlockCopy(aArray, aPStartY, intArray, 0, aSizeGraph * sizeof(int));
                    var scaling = Math.Pow(2, 32);
                    for (int i = 0; i < aSizeGraph; i++)
                    {
                        spectrumArray[i] = (float)(exponent * intArray[i] / scaling);
                    }
                }
                else if (aValueType == ValueType.Int16)
                {
                    var shortArray = new short[aSizeGraph];
                    Buffer.BlockCopy(aArray, aPStartY, shortArray, 0, aSizeGraph * sizeof(short));
                    var scaling = Math.Pow(2, 16);
                    for (int i = 0; i < aSizeGraph; i++)
                    {
                        spectrumArray[i] = (float)(exponent * shortArray[i] / scaling);
                    }
                }
            }
            return spectrumArray;
        }


        /// <summary>
        /// Spaces points evenly from ffirst to flast inclusive. For example, 100 to 400 with 4
        /// points gives a step of 100 and values 100, 200, 300, 400. The 4-point minimum keeps the
        /// divisor above zero.
        /// </summary>
        private static double[] calculateXDataFromFirstLast(SPCHeader aStruct, int aSizeGraph)
        {
            var xData = new double[aSizeGraph];
            var first = aStruct.ffirst;
            var xDataIncrement = (aStruct.flast - first) / (aSizeGraph - 1);

            for (int i = 0; i < aSizeGraph; i++) //calculate xData
            {
                xData[i] = first + i * xDataIncrement;
            }
            return xData;
        }

        /// <summary>
        /// Reads aSizeGraph 4-byte floats starting at aPStartX and widens them to double.
        /// </summary>
        private static double[] readXData(byte[] aArray, int aPStartX, int aSizeGraph)
        {
            throwIfOutsideFile(aArray, aPStartX, aSizeGraph, 4, "Reading Global XData");
            var xDataFileSize = aSizeGraph * 4;


            float[] arrTemp = new float[aSizeGraph];
            Buffer.BlockCopy(aArray, aPStartX, arrTemp, 0, xDataFileSize);
            return arrTemp.Select(x => (double)x).ToArray();
        }




        /// <summary>
        /// A null exponent means float data. Otherwise TSPREC selects 16-bit integers and its
        /// absence selects 32-bit integers.
        /// </summary>
        private static ValueType getValueType(int? aExponent, SPCFlags aFlags)
        {
            ValueType valueType;
            if (aExponent != null)
            {
                if (aFlags.HasFlag(SPCFlags.TSPREC))
                    valueType = ValueType.Int16;
                else
                    valueType = ValueType.Int32;
            }
            else
            {
                valueType = ValueType.Float;
            }

            return valueType;

        }

        /// <summary>
        /// The long cast keeps start + count * size from overflowing int. Negative starts and
        /// counts are rejected as well.
        /// </summary>
        private static void throwIfOutsideFile(byte[] aArray, int aPStart, int aCount, int aValueSize, string aContext)
        {
            if (aPStart < 0 || aCount < 0 || aPStart + (long)aCount * aValueSize > aArray.Length)
                throw new ElvoTraParseException(aContext + ": File Size is too small");
        }

        private static void throwIfSpectrumTooSmall(int aSizeGraph)
        {
            if (aSizeGraph < 4)
                throw new ElvoTraParseException($"Number of data points: {aSizeGraph}, must be >= 4");
        }


        /// <summary>
        /// Only fxtype 13 (wavenumber) and 3 (nanometers) are accepted; any other value stops the
        /// whole import.
        /// </summary>
        private static SpectralUnit getSpectralUnit(byte aFXType)
        {
            SpectralUnit unit;
            if (aFXType == 13)
            {
                unit = SpectralUnit.Wavenumber;
            }
            else if (aFXType == 3)
            {
                unit = SpectralUnit.NM;
            }
            else
            {
                throw new ElvoTraParseException("Unknown XUnit: " + aFXType +
                    "\nExpecting Spectral Unit\n" +
                    13 + " = Raman Shift 1/cm\n" +
                    3 + " = Nanometer\n");

            }

            return unit;
        }

        /// <summary>
        /// With no shared x axis, reads this subfile's own x floats at the block start, converts
        /// them to nm and moves the y start past them. A spectrum is rejected if any x or y value
        /// is NaN or infinite.
        /// </summary>
        private static ImportedSpectrum readSpectrum(int aPStartBlock, double aExcitationWavelength, byte[] aArray, SpectralUnit aUnit, string aMyCaption, int? aExponent, ValueType aValueType, int aSizeGraph, double[] aGlobalXData)
        {
            int currentPStartBlock = aPStartBlock;

            double[] xData = aGlobalXData;

            if (xData == null)
            {
                xData = readXData(aArray, aPStartBlock, aSizeGraph);
                xData = SpectralUnitConverter.ConvertToNM(xData, aUnit, aExcitationWavelength);

                currentPStartBlock += aSizeGraph * 4;
            }


            var specArray = readYData(aArray, aExponent, aValueType, aSizeGraph, currentPStartBlock);


            bool xDataContainsNaNInf = xData.Any(x => double.IsInfinity(x) || double.IsNaN(x));
            bool yDataContainsNaNInf = specArray.Any(x => float.IsInfinity(x) || float.IsNaN(x));

            if (xDataContainsNaNInf)
                throw new ElvoTraParseException("XData numbers contain infinity/NaN");
            if (yDataContainsNaNInf)
                throw new ElvoTraParseException("YData numbers contain infinity/NaN, exponent = " + aExponent);

            // Each spectrum is created with an empty metadata dictionary.
            return new ImportedSpectrum(aMyCaption, specArray, xData, aExcitationWavelength, new Dictionary<string, object>());
        }
    }
}
