/*
 * Pairs one equidistant Raman spectrum with three independent set-membership flags; records
 * compare by value.
 */
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public record SetNumberAndRamanData(EquidistantRamanSpectrum RamanData, bool UsedInSet1, bool UsedInSet2, bool UsedInSet3);
}
