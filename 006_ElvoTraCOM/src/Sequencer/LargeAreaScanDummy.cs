/*
 * Stands in for the large area scan: each run method drops its arguments and calls runScan.
 * runScan waits for the active sequencer to finish and then delays by DelayInMs, and IsRunning
 * tracks whether such a run is under way.
 */
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;

namespace ElvoTra.COM.Sequencer
{
    public class LargeAreaScanDummy : VMBase, ILargeAreaScan
    {
        private readonly IActiveSequencer activeSequencer;
        private bool isRunning;

        public IntParameter DelayInMs { get; } = new IntParameter("Delay", 0, 20000, 1000);

        public LargeAreaScanDummy(IActiveSequencer aActiveSequencer)
        {
            activeSequencer = aActiveSequencer;
        }

        /// <summary>
        /// Raises PropChanged only on a real change, so repeated writes of the same value stay
        /// silent.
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

        /// <summary>
        /// Both area overloads behave the same: position and settings are ignored.
        /// </summary>
        public Task<SequencerExecutionResult> RunLargeAreaScanArea(CenterPositionSettings aCenterPositionSettings, AreaScanSettings aAreaScanSettings, CancellationToken ct)
        {
            return runScan(ct);
        }

        public Task<SequencerExecutionResult> RunLargeAreaScanArea(CenterPositionSettings aCenterPositionSettings, CancellationToken ct)
        {
            return runScan(ct);
        }

        public Task<SequencerExecutionResult> RunLargeAreaScanStack(CenterPositionSettings aCenterPosition, StackScanSettings aStackScanSettings, CancellationToken ct)
        {
            return runScan(ct);
        }

        public Task<SequencerExecutionResult> RunLargeAreaScanDepth(CenterPositionSettings centerPosition, DepthScanSettings depthScanSettings, CancellationToken ct)
        {
            return runScan(ct);
        }

        /// <summary>
        /// IsRunning is cleared in finally, so it drops to false whether the run completes, is
        /// cancelled or throws. Concurrent runs share this single flag.
        /// </summary>
        private async Task<SequencerExecutionResult> runScan(CancellationToken ct)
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
