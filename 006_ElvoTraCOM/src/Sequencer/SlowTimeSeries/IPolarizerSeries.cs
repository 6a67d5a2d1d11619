/*
 * Polarizer series runs, cancellable and returning a SequencerExecutionResult, with or without
 * explicit SlowTimeSeriesSettings.
 */
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;

namespace ElvoTra.COM.Sequencer.SlowTimeSeries
{
    public interface IPolarizerSeries
    {
        Task<SequencerExecutionResult> RunPolarizerSeries(SlowTimeSeriesSettings aSettings, CancellationToken ct);
        Task<SequencerExecutionResult> RunPolarizerSeries(CancellationToken ct);
    }
}
