/*
 * Pairs a database spectrum with the spectrum shown against it for comparison; the constructor
 * throws ArgumentNullException if either one is null, so both properties are never null.
 */
using System;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public class ComparisonResult
    {
        
        public ComparisonResult(EquidistantRamanSpectrum aDatabaseSpectrum, EquidistantRamanSpectrum aSearchSpectrum)
        {
            DatabaseSpectrum = aDatabaseSpectrum ?? throw new ArgumentNullException(nameof(aDatabaseSpectrum));
            SearchSpectrum = aSearchSpectrum ?? throw new ArgumentNullException(nameof(aSearchSpectrum));
        }

        public EquidistantRamanSpectrum DatabaseSpectrum { get; }
        public EquidistantRamanSpectrum SearchSpectrum { get; }
    }
}
