/*
 * Pairs a spectrum with the integration time it was recorded with. The constructor copies the
 * spectrum into a read-only list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.SpectrumEvaluation
{
    public struct SpectrumWithIntegrationTime
    {
        public readonly IReadOnlyList<float> Spectrum;
        public readonly TimeSpan IntegrationTime;

        public SpectrumWithIntegrationTime(IEnumerable<float> aSpectrum, TimeSpan aIntegrationTime)
        {
            Spectrum = aSpectrum.ToList().AsReadOnly();
            IntegrationTime = aIntegrationTime;
        }
    }
}
