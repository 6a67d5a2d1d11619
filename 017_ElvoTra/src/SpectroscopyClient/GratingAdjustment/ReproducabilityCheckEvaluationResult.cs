/*
 * Pairs a ReproducabilityCheckData with a SpectrumPeakEvaluationResult in one positional record.
 */
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrumEvaluation;

namespace ElvoTra.SpectroscopyClient.GratingAdjustment
{
    public record ReproducabilityCheckEvaluationResult(ReproducabilityCheckData Data, SpectrumPeakEvaluationResult PeakResult);
}
