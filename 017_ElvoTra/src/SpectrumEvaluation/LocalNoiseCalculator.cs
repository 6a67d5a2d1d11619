/*
 * Computes one local noise value from a noise spectrum over the given range.
 */
using System.Collections.Generic;
using ElvoTra.Base;

namespace ElvoTra.SpectrumEvaluation
{
	public delegate float LocalNoiseCalculator(IEnumerable<float> aNoiseSpectrum, DoubleRange rangeForLocalNoiseCalculation);
}
