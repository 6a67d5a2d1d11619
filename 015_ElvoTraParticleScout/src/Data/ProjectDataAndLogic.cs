/*
 * Holds the particles, image and exclusion mask of a project. ProjectData is a fixed snapshot that
 * checks that image and mask agree in size. ProjectDataAndLogic owns a mutable particle list and
 * disposes particles it replaces or deletes. When not licensed it caps every new list at ten
 * particles, and it raises OnParticlesChanged after list changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Data
{
    public class ProjectData : IProjectData
    {
        public ProjectData(List<Particle> aParticleList, RgbImageWithCoordinates aImageWithCoordinatesOrNull, ImageMask aExclusionMaskOrNull = null)
        {
            ParticleList = aParticleList ?? throw new ArgumentNullException(nameof(aParticleList));
            // Sizes must match in width and height; a mask without an image is rejected next.
            if (aImageWithCoordinatesOrNull != null && aExclusionMaskOrNull != null && aImageWithCoordinatesOrNull.RgbMat.Size() != aExclusionMaskOrNull.Value.Size())
                throw new ArgumentException("Image and Mask must have the same Size");
            if (aImageWithCoordinatesOrNull == null && aExclusionMaskOrNull != null)
                throw new ArgumentNullException("Image must not be null if mask is set");

            ImageWithCoordinatesOrNull = aImageWithCoordinatesOrNull;
            ExclusionMaskOrNull = aExclusionMaskOrNull;
        }

        public List<Particle> ParticleList { get; }

        public RgbImageWithCoordinates ImageWithCoordinatesOrNull { get; }

        public ImageMask ExclusionMaskOrNull { get; }
    }

    public class ProjectDataAndLogic : IDisposable, IProjectDataAndLogic
    {
        /// <summary>
        /// Fixed at construction; when false, every list assignment passes through the ten-particle
        /// demo filter.
        /// </summary>
        readonly bool isParticleScoutLicensed;

        List<Particle> particleList = new List<Particle>();

        public ProjectDataAndLogic(bool aIsParticleScoutLicensed)
        {
            isParticleScoutLicensed = aIsParticleScoutLicensed;
        }

        /// <summary>
        /// Returns a copy on each access, so editing it changes nothing here; changes must go
        /// through the methods below.
        /// </summary>
        public List<Particle> ParticleList => particleList.ToList();

        public RgbImageWithCoordinates ImageWithCoordinatesOrNull { get; private set; }

        public ImageMask ExclusionMaskOrNull { get; private set; }

        public event Action<ParticlesChangedEventArgs> OnParticlesChanged;

        public void SendParticlesChangedEvent(ParticlesChangedEventArgs aEventArgs)
        {
            OnParticlesChanged?.Invoke(aEventArgs);
        }


        /// <summary>
        /// Each particle is disposed after removal, even if it was not in the list; the event fires
        /// even for an empty argument.
        /// </summary>
        public void DeleteParticles(List<Particle> aParticlesToDelete)
        {
            Logger.LogWithCall($"{aParticlesToDelete.Count} Particles");
            foreach (var part in aParticlesToDelete)
            {
                particleList.Remove(part);
                part.Dispose();
            }
            OnParticlesChanged?.Invoke(ParticlesChangedEventArgs.CreateListChanged());
        }

        /// <summary>
        /// The image and mask are assigned before the change event fires, so handlers see the new
        /// particles with the new image and mask.
        /// </summary>
        public void NewProject(List<Particle> aParticleList, RgbImageWithCoordinates aImageWithCoordinatesOrNull, ImageMask aExclusionMask)
        {
            //optimization: Skip OnParticlesChanged if the old and the new list are both empty!
            var anyOldParticle = ParticleList.Any();
            // anyOldParticle has to be read above, because this call empties the list.
            disposeParticleList();
            particleList = useAllOrFilterForDemoMode(aParticleList);
            ImageWithCoordinatesOrNull = aImageWithCoordinatesOrNull;
            ExclusionMaskOrNull = aExclusionMask;
            if (anyOldParticle || ParticleList.Any())
            {
                OnParticlesChanged?.Invoke(ParticlesChangedEventArgs.CreateListChanged());
            }
        }

        /// <summary>
        /// The filter sees the merged list, so in demo mode ten held plus five added leave the ten
        /// of fifteen with the largest Area.
        /// </summary>
        public void AddParticleList(List<Particle> aParticleList)
        {
            Logger.LogWithCall($"{aParticleList.Count} Particles");
            particleList.AddRange(aParticleList);
            particleList = useAllOrFilterForDemoMode(particleList);
            OnParticlesChanged?.Invoke(ParticlesChangedEventArgs.CreateListChanged());
        }

        /// <summary>
        /// Unlike NewProject, the event always fires, and image and mask keep their values.
        /// </summary>
        public void SetParticleList(List<Particle> aParticleList)
        {
            Logger.LogWithCall($"{aParticleList.Count} Particles");
            disposeParticleList();
            particleList = useAllOrFilterForDemoMode(aParticleList);
            OnParticlesChanged?.Invoke(ParticlesChangedEventArgs.CreateListChanged());
        }

        /// <summary>
        /// Only the property changes; no event is raised and no size check against the mask is
        /// made.
        /// </summary>
        public void SetImage(RgbImageWithCoordinates aRgbImageWithCoordinates)
        {
            Logger.LogWithCall();
            ImageWithCoordinatesOrNull = aRgbImageWithCoordinates;
        }

        public void SetExclusionMask(ImageMask aExclusionMask)
        {
            Logger.LogWithCall();
            ExclusionMaskOrNull = aExclusionMask;
        }

        private List<Particle> useAllOrFilterForDemoMode(List<Particle> aParticleList)
        {
            if (isParticleScoutLicensed)
            {
                return aParticleList; //no need to filter
            }

            return filterParticlesForNotLicensedDemoMode(aParticleList);
        }

        /// <summary>
        /// Only the first particle decides whether Area is used, and later particles without it
        /// sort as 0. With twelve particles, the ten largest areas remain, largest first. Otherwise
        /// a new Guid per particle used as the sort key shuffles the list, so ten or fewer
        /// particles all stay, in random order.
        /// </summary>
        private static List<Particle> filterParticlesForNotLicensedDemoMode(List<Particle> aList)
        {
            //select the biggest particles in demo mode:
            var first = aList.FirstOrNull();
            if (first != null)
            {
                var area = first.Properties.GetPropertyOrNull(DefinedPropertyDescriptions.Area);
                if (area != null)
                {
                    return aList.OrderByDescending(x => x.GetDoublePropertyValueOrZero(DefinedPropertyDescriptions.Area.Name)).Take(10).ToList(); 
                }
            }

            //if area is not set or particle list is empty pick 10 arbitrary particles by guid:
            return aList.OrderBy(x => Guid.NewGuid()).Take(10).ToList();
        }

        /// <summary>
        /// Clearing after disposal leaves no disposed particle in the list.
        /// </summary>
        private void disposeParticleList()
        {
            particleList.ForEach(x => x.Dispose());
            particleList.Clear();
        }

        public void Dispose()
        {
            disposeParticleList();
        }
    }
}
