/*
 * Asks for a target file, then writes the first spectrum of each particle that has one into a
 * single SPC file in the chosen x unit. ExportToFileShowError handles the dialog and the errors.
 * Export has no UI, lets exceptions propagate and can be called directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence.SpectrumImporter;
using ElvoTra.ParticleScout.Data;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.ImportExport.Export
{
    /// <summary>
    /// Writes the first spectrum of each particle into one SPC file, each spectrum named after its particle.
    /// </summary>
    public static class ExportParticlesSPC
    {
        public static void ExportToFileShowError(List<Particle> aParticles, SPCExporter.SpectralXUnit aXUnit)
        {
            var fileName = SaveFileDialog.ShowAndGetFileNameOrNull("Export Spectra", "SPC Files (*.spc)|*.spc");
            // Cancelling the dialog writes nothing.
            if (fileName == null)
                return;
            try
            {
                Export(fileName, aParticles, aXUnit);
            }
            catch (WavenumberConverter.ConvertException ex)
            {
                // Unit conversion failures get their own message. Any other exception goes to the
                // general catch below, which shows file errors or rethrows.
                DialogHelper.ShowError("Error exporting spectra:\n\n" + ex.Message);
            }
            catch (Exception ex)
            {
                ex.HandleAndShowFileExceptionOrRethrow("Error exporting spectra");
            }
        }

        public static void Export(string aFileName, List<Particle> aParticles, SPCExporter.SpectralXUnit aXUnit)
        {
            // Particles without a spectrum are skipped, so the file can hold fewer spectra than
            // there are particles.
            var spectra = aParticles.Where(x => x.HasSpectrum).Select(x => withCaption(x.FirstSpectrumAndMaterial.Spectrum.ToArbitrarySpacedNonDB(), x.Name)).ToArray();
            SPCExporter.Export(aFileName, aXUnit, spectra);
        }

        /// <summary>
        /// Copies the spectrum with the same excitation wavelength and data, replacing only the
        /// caption.
        /// </summary>
        private static ArbitrarySpacedRamanSpectrum withCaption(ArbitrarySpacedRamanSpectrum aSpectrum, string aCaption) =>
            new ArbitrarySpacedRamanSpectrum(aCaption, aSpectrum.ExcitationWavelength, aSpectrum.XDataNanometer, aSpectrum.YData);
    }
}
