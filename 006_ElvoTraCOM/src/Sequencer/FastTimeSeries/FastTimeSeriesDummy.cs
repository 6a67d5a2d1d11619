/*
 * Stands in for the fast time series by ignoring the settings and running a dummy sequence on the
 * active sequencer with the value 1000.
 */
namespace ElvoTra.COM.Sequencer.FastTimeSeries;

using System.Threading;
using System.Threading.Tasks;

public class FastTimeSeriesDummy : IFastTimeSeries
{
    private readonly IActiveSequencer activeSequencer;

    public FastTimeSeriesDummy(IActiveSequencer aActiveSequencer)
    {
        activeSequencer = aActiveSequencer;
    }

    public async Task<SequencerExecutionResult> Run(FastTimeSeriesSettings aSettings, CancellationToken ct)
    {
        return await DummySequenceRunner.RunDummySequence(activeSequencer, 1000, ct);
    }
}
