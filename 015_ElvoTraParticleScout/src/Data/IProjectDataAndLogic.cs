/*
 * Separates read access to a project's particles, image and exclusion mask from the operations
 * that replace, extend or shrink the particle list and announce those changes through
 * OnParticlesChanged.
 */
using System;
using System.Collections.Generic;

namespace ElvoTra.ParticleScout.Data
{
    public interface IProjectData
    {
        List<Particle> ParticleList { get; }

        RgbImageWithCoordinates ImageWithCoordinatesOrNull { get; }

        ImageMask ExclusionMaskOrNull { get; }
        
    }

    public interface IProjectDataAndLogic : IProjectData
    {
        void NewProject(List<Particle> aParticleList, RgbImageWithCoordinates aImageWithCoordinatesOrNull, ImageMask aExclusionMask);

        void SetParticleList(List<Particle> aParticleList);

        void AddParticleList(List<Particle> aParticleList);

        void DeleteParticles(List<Particle> aParticlesToDelete);

        event Action<ParticlesChangedEventArgs> OnParticlesChanged;

        /// <summary>
        /// Lets other code raise the change event, e.g. for property, selection or flag changes.
        /// </summary>
        void SendParticlesChangedEvent(ParticlesChangedEventArgs aEventArgs);
    }
}
