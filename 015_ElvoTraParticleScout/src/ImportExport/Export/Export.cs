/*
 * Connects the export commands of ExportVM to actions on the particle manager's data. Most
 * commands take the sorted, flagged particle list, check that something qualifies and show an
 * information message instead of exporting when nothing does. The clipboard export uses the
 * current selection instead. The nanometre and wavenumber variants of a spectrum export differ
 * only in the unit bound when the command is created.
 */
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence.SpectrumImporter;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.ParticleManager;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.ImportExport.Export
{
    class Export
    {
        private readonly ParticleManagerIntegrator particleManager;

        public ExportVM VM { get; }

        public Export(ParticleManagerIntegrator aParticleManager)
        {
            particleManager = aParticleManager;

            // The view model is created and all its commands are assigned here, so the commands
            // work as soon as the constructor returns.
            VM = new ExportVM();
            VM.ExportParticleSpectraToFileCommand = new ActionCommand(() => exportSpectraToFile(ExportRamanData.SpectralXUnit.Nanometer));
            VM.ExportParticleSpectraToFile1CMCommand = new ActionCommand(() => exportSpectraToFile(ExportRamanData.SpectralXUnit.Wavenumber1CM));
            VM.ExportSelectedParticleSpectrumToElvoTraProjectCommand = new ActionCommand(() => exportSelectedSpectrumToElvoTraProjectClipboard());
            VM.ExportCsvCommand = new ActionCommand(() => exportCsv());
            VM.ExportParticleSpectraToSPCFileCommand = new ActionCommand(() => exportSpectraToSPCFile(SPCExporter.SpectralXUnit.Nanometer));
            VM.ExportParticleSpectraToSPC1CMFileCommand = new ActionCommand(() => exportSpectraToSPCFile(SPCExporter.SpectralXUnit.Rel1CM));
            VM.ExportParticleImagesCommand = new ActionCommand(() => exportImages());
        }

        private void exportImages()
        {
            // The image is checked first, so with no image loaded the user never sees the
            // flagged-particles message.
            var image = particleManager.GetImageOrNull();
            if (image == null)
            {
                DialogHelper.ShowInformation("No image found");
                return;
            }

            var particles = particleManager.GetSortedAndFlaggedParticleList();
            if (!particles.Any())
            {
                DialogHelper.ShowInformation("No particles are flagged.");
                return;
            }

            ExportParticleImages.ExportToFile(particles, image);
        }

        private void exportCsv()
        {
            var particles = particleManager.GetSortedAndFlaggedParticleList();
            if (!particles.Any())
            {
                DialogHelper.ShowInformation("No particles are flagged.");
                return;
            }

            ExportParticlesCSV.ExportToFile(particles);
        }

        private void exportSpectraToSPCFile(SPCExporter.SpectralXUnit aXUnit)
        {
            var particles = particleManager.GetSortedAndFlaggedParticleList();
            // Particles without a spectrum are dropped, so the SPC export receives only particles
            // that have spectra.
            particles = particles.Where(x => x.HasSpectrum).ToList();
            if (!particles.Any())
            {
                DialogHelper.ShowInformation("No particles with spectra are flagged.");
                return;
            }
            ExportParticlesSPC.ExportToFileShowError(particles, aXUnit);
        }

        private void exportSpectraToFile(ExportRamanData.SpectralXUnit aUnit)
        {
            // Only the count is filtered here. The export call below receives the full flagged
            // list, fetched again, including particles without spectra.
            var spectraParticleCount = particleManager.GetSortedAndFlaggedParticleList().Count(x => x.HasSpectrum);
            if (spectraParticleCount == 0)
            {
                DialogHelper.ShowInformation("Please flag particles with attached spectra");
                return;
            }
            ExportSpectra.ExportToFile(particleManager.GetSortedAndFlaggedParticleList(), aUnit);
        }

        private void exportSelectedSpectrumToElvoTraProjectClipboard()
        {
            var selectedWithSpectrum = particleManager.GetSelectionChanger().SelectedParticles.Where(x => x.HasSpectrum).ToArray();

            // An empty selection stops with a message. More than 20 spectra need confirmation, and
            // choosing No or Cancel ends the export.
            if (selectedWithSpectrum.Any() == false)
            {
                DialogHelper.ShowInformation("Particles with attached spectrum must be selected");
                return;
            }
            else if (selectedWithSpectrum.Length > 20 && DialogHelper.ShowOKCancel("Too many spectra selected (out of specification).\n\nReally export > 20 Spectra to ElvoTra Project?").IsNoOrCancel())
                return;

            // The first spectrum of each selected particle is converted to its non-database
            // arbitrary-spaced form before it is put on the clipboard.
            ExportRamanData.ExportToClipboard(selectedWithSpectrum.Select(x => x.FirstSpectrumAndMaterial.Spectrum).Select(x => x.ToArbitrarySpacedNonDB()).ToArray(), false);
        }
    }
}
