/*
 * Two settable corner positions, referenced by Particle.BoundingBox in the exchange data.
 */
namespace ElvoTra.ParticleScout.ZeissImportExport
{
    public class BoundingBox
    {
        public Position LeftTop { get; set; }
        public Position RightBottom { get; set; }
    }
}
