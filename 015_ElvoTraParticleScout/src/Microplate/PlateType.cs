/*
 * Microplate formats; the description text carries the well count, e.g. Wells384 as "384 Wells".
 */
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Microplate
{
    public enum PlateType
    {
        [ElvoTraDescription("96 Wells")]
        Wells96,
        [ElvoTraDescription("384 Wells")]
        Wells384,
        [ElvoTraDescription("1536 Wells")]
        Wells1536
    }
}
