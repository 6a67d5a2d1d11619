/*
 * Reads the scan table Z moving mode, with Init, a plain GetMode and a GetModeThrowIfChanged
 * variant.
 */
using ElvoTra.COM.ScanTable;

namespace ElvoTra.COM.Sequencer
{
    public interface IZMovingModeGetter
    {
        void Init();
        ElvoTraControlScanTableMovingMode GetModeThrowIfChanged();
        ElvoTraControlScanTableMovingMode GetMode();
    }
}
