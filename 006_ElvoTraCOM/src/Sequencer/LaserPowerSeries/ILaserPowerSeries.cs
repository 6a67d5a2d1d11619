/*
 * Runs a laser power series from its settings, can be cancelled, and returns a
 * SequencerExecutionResult.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.COM.Sequencer.LaserPowerSeries
{
    public interface ILaserPowerSeries
    {
        Task<SequencerExecutionResult> Run(LaserPowerSeriesSettings aSettings, CancellationToken ct);
    }
}
