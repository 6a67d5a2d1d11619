/*
 * Declares two contracts in separate namespaces. One applies AnalyzerPolarizerSeriesSettings
 * asynchronously. The other runs slow time series that can be cancelled and return a
 * SequencerExecutionResult, with one overload taking SlowTimeSeriesSettings and one taking none.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.COM.Sequencer
{
    public interface IAnalyzerPolarizerStateSetter
    {
        Task SetState(AnalyzerPolarizerSeriesSettings aSettings);
    }
}

namespace ElvoTra.COM.Sequencer.SlowTimeSeries
{
    public interface ISlowTimeSeries
    {
        Task<SequencerExecutionResult> RunSlowTimeSeries(SlowTimeSeriesSettings aSlowTimeSeriesSettings, CancellationToken ct);
        Task<SequencerExecutionResult> RunSlowTimeSeries(CancellationToken ct);
    }
}
