using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.SpectrumEvaluation
{
	/// <summary>
	/// Passing null as the background skips background data.
	/// </summary>
	public delegate Task<SpectrumWithIntegrationTime> GetSpectrumWithIntegrationTime(TimeSpan aIntegrationTime, int nrOfSpectraToAccumulate, ISpectrumAccumulationStrategy accumulationStrategy, CancellationToken cancelToken, IEnumerable<float> BackgroundSpectrumOrNull);
}
