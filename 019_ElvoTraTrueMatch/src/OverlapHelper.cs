/*
 * Computes the plain overlap of a reference with a list of spectra inside a range. It returns null
 * when the overlap is missing or narrower than a minimum width, and counts each such rejection.
 */
using System.Collections.Generic;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch;

public static class OverlapHelper
{
    public static OverlapResult CalculateOverlapOrNullAndCheckMinimumOverlap(int aSearchSpectrumIndex, EquidistantRamanSpectrum aReferenceSpectrum, List<EquidistantRamanSpectrum> aSpectrumList, float aMinimumOverlapWavenumbers, DoubleRange aOverlapRange, int[] aNumNotAllowedBecauseOfOverlap)
    {
        var overlap = Overlap.CalculateOverlapOrNull(aReferenceSpectrum, aSpectrumList, false, aOverlapRange);

        if (overlap == null || overlap.OverlapWavenumbers < aMinimumOverlapWavenumbers)
        {
            // An index of -1 counts the rejection against every counter, and any other index
            // against that one counter; Interlocked keeps the counts correct across threads.
            if (aSearchSpectrumIndex == -1)
            {
                for (var i = 0; i < aNumNotAllowedBecauseOfOverlap.Length; i++)
                {
                    Interlocked.Increment(ref aNumNotAllowedBecauseOfOverlap[i]);
                }
            }
            else
            {
                Interlocked.Increment(ref aNumNotAllowedBecauseOfOverlap[aSearchSpectrumIndex]);
            }
            overlap = null;
        }
        return overlap;
    }
}
