/*
 * Image scans around a center position, each asynchronous and cancellable, and each returning a
 * SequencerExecutionResult. Area scans come with or without explicit AreaScanSettings and take a
 * Z-by-feedback flag. Stack and depth scans take their own settings and have no such flag.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.COM.Sequencer
{
    public interface IImageScan
    {
        Task<SequencerExecutionResult> RunImageScanArea(CenterPositionSettings aCenterPosition, bool aIsZByFeedback, CancellationToken ct);
        Task<SequencerExecutionResult> RunImageScanArea(CenterPositionSettings aCenterPosition, AreaScanSettings aAreaScanSettings,
            bool aIsZByFeedback, CancellationToken ct);
        Task<SequencerExecutionResult> RunImageScanStack(CenterPositionSettings aCenterPosition, StackScanSettings aStackImageScanSettings, CancellationToken ct);
        Task<SequencerExecutionResult> RunImageScanDepth(CenterPositionSettings aCenterPosition, DepthScanSettings aDepthScanSettings, CancellationToken ct);
    }
}
