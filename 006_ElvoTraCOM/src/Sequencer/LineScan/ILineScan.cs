/*
 * Line scan runs, cancellable and returning a SequencerExecutionResult, with or without
 * LineScanSettings. LineScanMode names the two choices: sample positioner or scan table.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.COM.Sequencer.LineScan
{
    public interface ILineScan
    {
        Task<SequencerExecutionResult> RunLineScan(LineScanSettings aSettings, CancellationToken ct);
        Task<SequencerExecutionResult> RunLineScan(CancellationToken ct);
    }

    public enum LineScanMode
    {
        SamplePositioner,
        ScanTable,
    }
}
