/*
 * Writes one or more spectra into a single binary SPC file that shares one explicit X array. Each
 * spectrum's X is taken in nanometers, or converted to relative wavenumbers with that spectrum's
 * own excitation wavelength. Only the first result is written. The file holds the header struct,
 * then the float X array, then for each spectrum in input order a subheader struct followed by its
 * float Y array.
 */
using System;
using System.IO;
using System.Linq;

namespace ElvoTra.Base.Persistence.SpectrumImporter
{
    public static class SPCExporter
    {
        public enum SpectralXUnit
        {
            Nanometer,
            Rel1CM
        }

        /// <summary>
        /// Every spectrum is converted and the converted X arrays are passed to
        /// Guard.EnumerablesEqual before the file is created.
        /// </summary>
        public static void Export(string aFileName, SpectralXUnit aXUnit, params ArbitrarySpacedRamanSpectrum[] aSpectra)
        {
            Guard.HasItems(aSpectra, "aSpectra");
            
            var aSpectraWithCaptions = aSpectra.Select(x =>
            {
                try
                {
                    return createSpectrumConvertXUnitOrThrow(x, aXUnit);
                }
                catch (WavenumberConverter.ConvertException convertException)
                {
                    // Adds the spectrum caption to the message so a failed conversion can be
                    // traced, while keeping the exception type.
                    throw new WavenumberConverter.ConvertException(convertException.Message + "\nSpectrum Name: " + x.Caption);
                }
            }).ToArray();

            Guard.EnumerablesEqual(aSpectraWithCaptions.Select(x => x.XData).ToArray(), "aXDatas");

            var header = new SPCHeader();

            header.fversn = (byte)'K'; // New format
            // X is stored as 4-byte floats; first and last of this float array fill ffirst and
            // flast.
            var aXDataFloat = aSpectraWithCaptions[0].XData.Select(x => MathBasics.SafeDoubleToFloat(x)).ToArray();
            var aSizeGraph = (uint) aXDataFloat.Length;
            var aSubFileCount = (uint) aSpectra.Length;
            var aXFirstPoint = aXDataFloat[0];
            var aXLastPoint = aXDataFloat[aSizeGraph-1];

            // TXVALS goes with the explicit X array written after the header. Several spectra add
            // the multi-file flags to the same setting.
            if (aSubFileCount == 1)
            {
                header.ftflgs = SPCFlags.TXVALS;
            }
            else
            {
                header.ftflgs = SPCFlags.TMULTI | SPCFlags.TORDRD | SPCFlags.TXVALS;
            }

            header.fexper = 0; // General Purpose spectrum

            header.fexp = 128; // Complete Data

            header.fnpts = aSizeGraph;
            header.ffirst = aXFirstPoint;
            header.flast = aXLastPoint;
            header.fnsub = aSubFileCount;


            // SPC x-type codes: 3 for nanometers, 13 for relative wavenumbers.
            if (aXUnit == SpectralXUnit.Nanometer)
            {
                header.fxtype = 3;
            }
            else if (aXUnit == SpectralXUnit.Rel1CM)
            {
                header.fxtype = 13;
            }
            else
            {
                throw new Exception("Not implemented");
            }

            header.fztype = 20; // Arbitrary Intensity

            header.fsource = "ElvoTra";
            
            // File.Create replaces any existing file. The using block closes it even when a write
            // throws.
            using (var aFS = File.Create(aFileName))
            {
                var headerByteArray = BinaryStructConverter.ToByteArray(header);
                aFS.Write(headerByteArray, 0, headerByteArray.Length);
                
                writeFloatArray(aXDataFloat, aFS); // Write Float X-Array
                
                // The counter starts at 0 and is written as both subindx and subtime, numbering
                // the subfiles 0, 1, 2 in input order.
                ushort i = 0;
                foreach (var aSpec in aSpectra)
                {
                    // Y comes straight from the original spectra; only X was converted.
                    writeSubHeaderAndSpectrum(aFS, aSizeGraph, aSpec.YData, i);
                    i++;
                }
            }
        }
        
        private static SpectrumWithCaption createSpectrumConvertXUnitOrThrow(ArbitrarySpacedRamanSpectrum aSpectrum, SpectralXUnit aXUnit)
        {
            var xData = aSpectrum.XDataNanometer;
            if (aXUnit == SpectralXUnit.Rel1CM)
            {
                xData = WavenumberConverter.NanometerToWavenumberOrThrow(xData, aSpectrum.ExcitationWavelength);
            }
            return new SpectrumWithCaption(aSpectrum.YData, xData);
        }

        /// <summary>
        /// Buffer.BlockCopy copies the floats' raw bytes, 4 per value, in the machine's native byte
        /// order.
        /// </summary>
        private static void writeFloatArray(float[] aFloatArray, FileStream aFS)
        {
            var aByteArray = new byte[aFloatArray.Length * sizeof(float)];
            Buffer.BlockCopy(aFloatArray, 0, aByteArray, 0, aByteArray.Length);
            aFS.Write(aByteArray, 0, aByteArray.Length);
        }

        private static void writeSubHeaderAndSpectrum(FileStream aFS, uint aSizeGraph, float[] aYData, ushort aIndex)
        {
            var subHeader = new SPCSubHeader();
            // Same exponent value as the main header; the Y array follows as raw floats.
            subHeader.subexp = 128;
            subHeader.subnpts = aSizeGraph;
            subHeader.subindx = aIndex;
            subHeader.subtime = aIndex;
            var subHeaderByteArray = BinaryStructConverter.ToByteArray(subHeader);
            aFS.Write(subHeaderByteArray, 0, subHeaderByteArray.Length);

            writeFloatArray(aYData, aFS);
        }
    }
}
