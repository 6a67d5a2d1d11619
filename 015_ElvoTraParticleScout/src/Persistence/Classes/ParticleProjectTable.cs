/*
 * Turns project data into a savable table and back. The constructor wraps the optional image and
 * exclusion mask as one-element collections next to a particle table, and GetProjectData unwraps
 * the first element of each when present, leaving null otherwise.
 */
using System.Linq;
using ElvoTra.Base.Persistence;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Persistence.Classes
{
    [ElvoTraSave("1125E4F1-35AE-479F-AD2B-257A446533C7", Version = 2u)]
    class ParticleProjectTable
    {
        public ParticleProjectTable()
        {

        }

        public ParticleProjectTable(IProjectData project)
        {
            if (project.ImageWithCoordinatesOrNull != null)
            {
                ImageWithCoordinatesOrNull = new ImageWithCoordinatesTable(new System.Collections.Generic.List<RgbImageWithCoordinates>() { project.ImageWithCoordinatesOrNull });
            }

            if (project.ExclusionMaskOrNull != null)
            {
                // The mask is stored as its matrix only; GetProjectData wraps it in a new
                // ImageMask on load.
                ExclusionMask = new OpenCvSharp.Mat[] { project.ExclusionMaskOrNull.Value };
            }

            Particles = new ParticleTable(project.ParticleList);
        }

        [ElvoTraSave("856677AA-CDF9-4BBD-B78E-78CC54DA0ED5")]
        public ParticleTable Particles;

        [ElvoTraSave("EF0A7E34-3F78-47BD-AD00-862D851BB854")]
        public ImageWithCoordinatesTable ImageWithCoordinatesOrNull;

        /// <summary>
        /// This field starts at version 2 of the class, and GetProjectData treats it as optional by
        /// checking for null and for an empty array.
        /// </summary>
        [ElvoTraSave("557024ED-0BB1-44D4-985A-FD0E0D2D664C", FirstVersion = 2u)]
        public OpenCvSharp.Mat[] ExclusionMask;
   
        public IProjectData GetProjectData()
        {
            RgbImageWithCoordinates image = null;
            if (ImageWithCoordinatesOrNull != null && ImageWithCoordinatesOrNull.Image.Any())
            {
                image = ImageWithCoordinatesOrNull.Get(0);
            }

            ImageMask mask = null;
            if (ExclusionMask != null && ExclusionMask.Any())
            {
                mask = new ImageMask(ExclusionMask[0]);
            }

            return new ProjectData(Particles.GetParticleList(), image, mask);
        }
    }
}
