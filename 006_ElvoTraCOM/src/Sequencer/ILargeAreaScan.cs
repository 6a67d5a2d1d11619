/*
 * Large area scans around a center position: area, stack and depth runs, each cancellable and each
 * returning a SequencerExecutionResult. The area overloads come with or without AreaScanSettings
 * and, unlike IImageScan, take no Z-by-feedback flag.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.COM.Sequencer
{
    public interface ILargeAreaScan
    {
        Task<SequencerExecutionResult> RunLargeAreaScanArea(CenterPositionSettings aCenterPosition, AreaScanSettings aAreaScanSettings, CancellationToken ct);
        Task<SequencerExecutionResult> RunLargeAreaScanArea(CenterPositionSettings aCenterPosition, CancellationToken ct);
        Task<SequencerExecutionResult> RunLargeAreaScanStack(CenterPositionSettings aCenterPosition, StackScanSettings aStackImageScanSettings, CancellationToken ct);
        Task<SequencerExecutionResult> RunLargeAreaScanDepth(CenterPositionSettings aCenterPosition, DepthScanSettings aDepthScanSettings, CancellationToken ct);
    }
}
