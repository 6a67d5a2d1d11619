/*
 * Per-particle exchange data: an ID, file names for the image, mask and transformation, named
 * numeric properties with units, contour points, a bounding box, a measurement position and
 * attached spectra.
 */
using System.Collections.Generic;

namespace ElvoTra.ParticleScout.ZeissImportExport
{
    public class Particle
    {
        public string ParticleId { get; set; }
        public string ParticleImageFileName { get; set; }
        public string ParticleMaskFileName { get; set; }
        public string ParticleTransformationFileName { get; set; }
        public List<ParticlePropertyDouble> Properties { get; set; }
        public List<Position> ContourPointsOrNull { get; set; }
        public BoundingBox BoundingBox { get; set; }
        public Position MeasurementPosition { get; set; }

        public List<Spectrum> SpectrumList { get; set; }
    }

    /// <summary>
    /// One named value with its unit, kept in Particle.Properties.
    /// </summary>
    public class ParticlePropertyDouble
    {
        public string Name { get; set; }
        public string Unit { get; set; }
        public double Value { get; set; }
    }
}
