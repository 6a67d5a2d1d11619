/*
 * An algorithm checks a spectrum taken at a given integration time against the total noise,
 * returns a result and exposes its maximum acceptable peak height.
 * IntegrationTimeOptimizerCriterium lists the possible outcomes.
 */
namespace ElvoTra.SpectrumEvaluation
{
	public interface IntegrationTimeOptimizationAlgorithm
	{
		IntegrationTimeOptimizerResult CheckSpectrumWithIntegrationTime(SpectrumWithIntegrationTime aSpectrumWithTime, float totalSpectrumNoise);

		double MaximumAcceptablePeakHeight { get; }
	}

	public enum IntegrationTimeOptimizerCriterium
	{
		noAdequatePeakToOptimizeFound,
		MaximalIntegrationTimeReached,
		PeakHeightTooLow,
		PeakHeightTooHigh,
		OptimalIntegrationTimeFound
	}
}
