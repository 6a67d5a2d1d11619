/*
 * Stands in for a real line scan: both overloads ignore any settings and run the same dummy
 * sequence on the active sequencer with the fixed argument 1000, so callers get a
 * SequencerExecutionResult without touching instrument parameters.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.COM.Sequencer.LineScan
{
    public class LineScanDummy : ILineScan
    {
        private readonly IActiveSequencer activeSequencer;

        public LineScanDummy(IActiveSequencer aActiveSequencer)
        {
            activeSequencer = aActiveSequencer;
        }

        public async Task<SequencerExecutionResult> RunLineScan(LineScanSettings aLineScanSettings, CancellationToken ct)
        {
            return await DummySequenceRunner.RunDummySequence(activeSequencer, 1000, ct);
        }

        public async Task<SequencerExecutionResult> RunLineScan(CancellationToken ct)
        {
            return await DummySequenceRunner.RunDummySequence(activeSequencer, 1000, ct);
        }
    }
}
