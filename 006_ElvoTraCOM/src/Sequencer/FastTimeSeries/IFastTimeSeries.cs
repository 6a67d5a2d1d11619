/*
 * Runs a fast time series from its settings, can be cancelled, and returns a
 * SequencerExecutionResult.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.COM.Sequencer.FastTimeSeries
{

    public interface IFastTimeSeries
    {
        Task<SequencerExecutionResult> Run(FastTimeSeriesSettings aSettings, CancellationToken ct);
    }
}
