/*
 * Runs a single spectrum measurement from its settings, can be cancelled, and returns a
 * SequencerExecutionResult.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.COM.Sequencer.SingleSpectrum
{
    public interface ISingleSpectrum
    {
        Task<SequencerExecutionResult> RunSingleSpectrum(SingleSpectrumSettings aSettings, CancellationToken ct);
    }
}
