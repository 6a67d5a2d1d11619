/*
 * Three destructive actions on a particle selection, each split into a Can check and a Do method:
 * clearing materials, clearing spectra, and removing the particles from the project. Each Can
 * method reports whether the action would affect any selected particle. Each Do method logs at
 * debug level, shows a confirmation with a count, and returns unchanged if the user answers no or
 * cancel. Materials and spectra are cleared by setting that field to null on every spectrum entry
 * of every selected particle, so the entries themselves remain.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.ParticleManager
{
    public static class DeleteHelper
    {
        public static bool CanDeleteSelectedMaterial(List<Particle> aParticles)
        {
            return aParticles.Any(x => x.HasMaterial);
        }

        public static void DeleteSelectedMaterial(List<Particle> aParticles)
        {
            Logger.LogWithCall(aParticles.Count + " Particles", LogLevel.Debug);

            // The dialog counts only particles that have a material, while the clearing below runs
            // over every selected particle; particles without a material are unaffected either
            // way.
            int numberOfParticlesWithMaterial = aParticles.Count(x => x.HasMaterial);
            if (DialogHelper.ShowOKCancel($"This will delete the material info of {numberOfParticlesWithMaterial} selected particles.\n\nReally delete material?").IsNoOrCancel())
                return;

            aParticles.ForEach(x => x.ParticleSpectrumList.ForEach(s => s.Material = null));
        }

        public static bool CanDeleteSelectedSpectra(List<Particle> aParticles)
        {
            return aParticles.Any(x => x.HasSpectrum);
        }

        public static void DeleteSelectedSpectra(List<Particle> aParticles)
        {
            Logger.LogWithCall(aParticles.Count + " Particles", LogLevel.Debug);

            // As with materials, the count covers only particles with a spectrum, but all entries
            // of all selected particles are nulled.
            if (DialogHelper.ShowOKCancel($"This will delete the spectra of {aParticles.Where(x => x.HasSpectrum).Count()} selected particles.\n\nReally delete spectra?").IsNoOrCancel())
                return;

            aParticles.ForEach(x => x.ParticleSpectrumList.ForEach(y => y.Spectrum = null));
        }

        public static bool CanDeleteSelectedParticles(List<Particle> aParticles)
        {
            return aParticles.Any();
        }

        public static void DeleteSelectedParticles(List<Particle> aParticles, IProjectDataAndLogic aProjectData)
        {
            Logger.LogWithCall(aParticles.Count + " Particles", LogLevel.Debug);

            if (DialogHelper.ShowOKCancel($"This will delete {aParticles.Count} selected particles.\n\nReally delete?").IsNoOrCancel())
                return;

            // Removal itself is left to the project data, given the same list whose size the
            // dialog showed.
            aProjectData.DeleteParticles(aParticles);
        }
    }
}
