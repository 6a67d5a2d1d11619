/*
 * Analyzer series runs, cancellable and returning a SequencerExecutionResult, with or without
 * explicit SlowTimeSeriesSettings.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.COM.Sequencer.SlowTimeSeries
{
    public interface IAnalyzerSeries
    {
        Task<SequencerExecutionResult> RunAnalyzerSeries(SlowTimeSeriesSettings aSettings, CancellationToken ct);
        Task<SequencerExecutionResult> RunAnalyzerSeries(CancellationToken ct);
    }
}
