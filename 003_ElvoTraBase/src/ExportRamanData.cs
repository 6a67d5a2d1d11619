using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ElvoTra.Base
{
    /// <summary>
    /// Writes spectra as plain text columns (x, intensity per spectrum, tab separated, caption
    /// line first), the form the ASCII importer reads back. With aXInNanometer the x axis is the
    /// spectrum's wavelength axis as it is; otherwise it is converted to Raman shift [1/cm] with the
    /// excitation wavelength.
    /// </summary>
    public static class ExportRamanData
    {
        public enum SpectralXUnit
        {
            Nanometer,
            Wavenumber1CM
        }

        public static void ExportToClipboard(ArbitrarySpacedRamanSpectrum aSpectrum, bool aXInNanometer)
        {
            ExportToClipboard(new[] { aSpectrum }, aXInNanometer);
        }

        public static void ExportToClipboard(ArbitrarySpacedRamanSpectrum[] aSpectra, bool aXInNanometer)
        {
            System.Windows.Clipboard.SetText(ConvertSpectraToString(aSpectra, aXInNanometer));
        }

        /// <summary>
        /// Writes one spectrum as a TrueMatch ASCII file, the format that ElvoTraASCIIImporter reads.
        /// </summary>
        public static void ConvertSpectrumIntoStream(ArbitrarySpacedRamanSpectrum aSpectrum, Stream aStream, bool aXInNanometer)
        {
            var lines = ConvertSpectraToString(new[] { aSpectrum }, aXInNanometer).Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries).Skip(1);
            var builder = new StringBuilder();
            builder.AppendLine("[ELVOTRA_TRUEMATCH_ASCII_HEADER]").AppendLine("[SpectrumHeader]").AppendLine("Title = " + aSpectrum.Caption);
            builder.AppendLine("ExcitationWavelength = " + aSpectrum.ExcitationWavelength.ToString(CultureInfo.InvariantCulture));
            builder.AppendLine("SpectrumSize = " + aSpectrum.YData.Length).AppendLine("XDataKind = " + (aXInNanometer ? "nm" : "1/cm")).AppendLine("[SpectrumData]");
            lines.ToList().ForEach(x => builder.AppendLine(x));
            var bytes = Encoding.UTF8.GetBytes(builder.ToString());
            aStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// One line per point of the first spectrum; each further spectrum adds its own x and y
        /// column pair, so spectra with different axes stay apart.
        /// </summary>
        public static string ConvertSpectraToString(ArbitrarySpacedRamanSpectrum[] aSpectra, bool aXInNanometer)
        {
            var xDatas = aSpectra.Select(x => aXInNanometer ? x.XDataNanometer : x.XDataNanometer.Select(nm => WavenumberConverter.NanometerToWavenumberOrNull(nm, x.ExcitationWavelength) ?? double.NaN).ToArray()).ToArray();
            var builder = new StringBuilder();
            builder.AppendLine(string.Join("\t", aSpectra.Select(x => (aXInNanometer ? "nm" : "1/cm") + "\t" + x.Caption)));
            int numLines = aSpectra.Max(x => x.YData.Length);
            for (int i = 0; i < numLines; i++)
            {
                builder.AppendLine(string.Join("\t", aSpectra.Select((spectrum, s) => i < spectrum.YData.Length
                    ? xDatas[s][i].ToString(CultureInfo.InvariantCulture) + "\t" + spectrum.YData[i].ToString(CultureInfo.InvariantCulture)
                    : "\t")));
            }
            return builder.ToString();
        }
    }
}
