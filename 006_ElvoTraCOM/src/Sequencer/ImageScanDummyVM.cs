/*
 * Stands in for the image scan: every run method ignores its position and settings and goes
 * through DummySequenceRunner with the delay taken from DelayInMs. IsRunning reports whether a run
 * is in progress and raises PropChanged from VMBase when it changes.
 */
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;

namespace ElvoTra.COM.Sequencer
{
    public class ImageScanDummyVM : VMBase, IImageScan
    {
        private readonly IActiveSequencer activeSequencer;
        private bool isRunning;

        public IntParameter DelayInMs { get; } = new IntParameter("Delay", 0, 20000, 1000);

        public ImageScanDummyVM(IActiveSequencer aActiveSequencer)
        {
            activeSequencer = aActiveSequencer;
        }

        /// <summary>
        /// PropChanged fires only when the value actually changes, so setting the same value twice
        /// raises one notification.
        /// </summary>
        public bool IsRunning
        {
            get => isRunning;
            set
            {
                if (isRunning != value)
                {
                    isRunning = value;
                    PropChanged(nameof(IsRunning));
                }
            }
        }

        public async Task<SequencerExecutionResult> RunImageScanArea(CenterPositionSettings aImageScanPosition, bool aIsZByFeedback, CancellationToken ct)
        {
            return await run(ct);
        }

        public async Task<SequencerExecutionResult> RunImageScanArea(CenterPositionSettings aImageScanPosition, AreaScanSettings aImageScanSettings, bool aIsZByFeedback, CancellationToken ct)
        {
            return await run(ct);
        }

        public async Task<SequencerExecutionResult> RunImageScanStack(CenterPositionSettings aCenterPosition, StackScanSettings aStackScanSettings, CancellationToken ct)
        {
            return await run(ct);
        }

        public async Task<SequencerExecutionResult> RunImageScanDepth(CenterPositionSettings aCenterPosition, DepthScanSettings aDepthScanSettings, CancellationToken ct)
        {
            return await run(ct);
        }

        /// <summary>
        /// IsRunning is set before the wait and reset in finally, so it returns to false on
        /// cancellation or an exception too. Overlapping runs share the one flag, and the first to
        /// finish clears it.
        /// </summary>
        private async Task<SequencerExecutionResult> run(CancellationToken ct)
        {
            IsRunning = true;
            try
            {
                return await DummySequenceRunner.RunDummySequence(activeSequencer, DelayInMs.Value, ct);
            }
            finally
            {
                IsRunning = false;
            }
        }
    }
}
