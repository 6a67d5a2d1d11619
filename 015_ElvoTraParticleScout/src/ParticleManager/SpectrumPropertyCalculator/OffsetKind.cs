/*
 * Offset kinds, each with an ElvoTraDescription text, such as "Range Average" for RangeAverage.
 */
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.ParticleManager.SpectrumPropertyCalculator
{
    public enum OffsetKind
    {
        [ElvoTraDescription("User Defined")]
        UserDefined,
        [ElvoTraDescription("Minimum")]
        Minimum,
        [ElvoTraDescription("Range Average")]
        RangeAverage
    }
}
