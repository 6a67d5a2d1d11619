/*
 * Fakes a sequencer run: RunDummySequence waits for the active sequencer to report finished, marks
 * the result to ignore warnings, then delays before returning it. The two mode tables hold
 * separate integers per sequencer, so Area is 0 for image scans but 1 for large area scans.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.COM.Sequencer
{
    public static class DummySequenceRunner
    {
        public static async Task<SequencerExecutionResult> RunDummySequence(IActiveSequencer aActiveSequencer, int aDelayInMS, CancellationToken ct)
        {
            var result = await aActiveSequencer.WaitActiveSequencerFinished(ct);
            result.SetIgnoreWarning(true);
            // If the token is cancelled during this delay, the awaited task throws and the already
            // finished result is not returned.
            await Task.Delay(aDelayInMS, ct);
            return result;
        }
    }

    public static class ImageScanModes
    {
        public static readonly int Area = 0;
        public static readonly int Depth = 2;
        public static readonly int Stack = 4;
    }

    public static class LargeAreaScanModes
    {
        public static readonly int Area = 1;
        public static readonly int Depth = 2;
        public static readonly int Stack = 3;
    }
}
