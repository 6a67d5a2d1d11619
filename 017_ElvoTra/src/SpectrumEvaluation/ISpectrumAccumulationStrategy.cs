/*
 * Strategy that combines several single spectra into one accumulated spectrum array.
 */
using System.Collections.Generic;

namespace ElvoTra.SpectrumEvaluation
{
	public interface ISpectrumAccumulationStrategy
	{
		float[] AccumulateSpectrum(List<float[]> singleSpectra);
	}
}
