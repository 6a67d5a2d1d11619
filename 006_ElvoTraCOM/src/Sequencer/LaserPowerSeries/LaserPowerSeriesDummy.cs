/*
 * Stands in for the laser power series by ignoring the settings and running a dummy sequence on
 * the active sequencer with the value 1000.
 */
namespace ElvoTra.COM.Sequencer.LaserPowerSeries;
using System.Threading;
using System.Threading.Tasks;

public class LaserPowerSeriesDummy : ILaserPowerSeries
{
    private readonly IActiveSequencer activeSequencer;

    public LaserPowerSeriesDummy(IActiveSequencer aActiveSequencer)
    {
        activeSequencer = aActiveSequencer;
    }

    public async Task<SequencerExecutionResult> Run(LaserPowerSeriesSettings aSettings, CancellationToken ct)
    {
        return await DummySequenceRunner.RunDummySequence(activeSequencer, 1000, ct);
    }
}
