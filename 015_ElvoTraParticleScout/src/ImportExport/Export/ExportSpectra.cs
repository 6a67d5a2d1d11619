/*
 * Asks for a text file and writes the spectra through ExportRamanData.ConvertSpectraToString. Any
 * exception from building or writing the text goes to the file-exception handler, which shows it
 * or rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.ImportExport.Export
{
    /// <summary>
    /// Writes the first spectrum of each particle with a spectrum as text columns, one x and one y column
    /// per particle, named after the particle.
    /// </summary>
    public static class ExportSpectra
    {
        public static void ExportToFile(List<Particle> aParticles, ExportRamanData.SpectralXUnit aUnit)
        {
            var fileName = SaveFileDialog.ShowAndGetFileNameOrNull("Export Spectra", FileFilters.TXT);
            // Cancelling the dialog writes nothing.
            if (fileName == null)
                return;
            try
            {
                // Particles without a spectrum are skipped. Each spectrum is renamed to its
                // particle so that its columns carry the particle name.
                var spectra = aParticles.Where(x => x.HasSpectrum).Select(x => withCaption(x.FirstSpectrumAndMaterial.Spectrum.ToArbitrarySpacedNonDB(), x.Name)).ToArray();
                // Nanometer passes true for the x data; every other unit passes false.
                File.WriteAllText(fileName, ExportRamanData.ConvertSpectraToString(spectra, aUnit == ExportRamanData.SpectralXUnit.Nanometer));
            }
            catch (Exception ex)
            {
                ex.HandleAndShowFileExceptionOrRethrow("Error exporting spectra");
            }
        }

        /// <summary>
        /// Copies the spectrum with the same excitation wavelength and data, replacing only the
        /// caption.
        /// </summary>
        private static ArbitrarySpacedRamanSpectrum withCaption(ArbitrarySpacedRamanSpectrum aSpectrum, string aCaption) =>
            new ArbitrarySpacedRamanSpectrum(aCaption, aSpectrum.ExcitationWavelength, aSpectrum.XDataNanometer, aSpectrum.YData);
    }
}
