/*
 * Scan table contract with per-axis locking and asynchronous moves in XY, XYZ or Z, or driven by
 * settings. It also reports the current position and the range of each axis as a named tuple.
 * OnScanTableMovingModeChanged carries no arguments, so a listener must call
 * GetScanTableMovingMode to read the new mode.
 */
using System;
using System.Threading.Tasks;

namespace ElvoTra.COM.ScanTable
{
    public enum ElvoTraControlScanTableMovingMode
    {
        ZForFeedback,
        ZByMicroscope,
        ZByScanTable,
        NoZMovement
    }

    public interface IScanTable
    {
        bool LockAxes(bool xAxis, bool yAxis, bool zAxis);
        void UnlockAxes();
        Task MoveToXY(double x, double y);
        Task MoveToXYZ(double x, double y, double z);
        Task MoveToZ(double z);
        Task MoveTo(ScanTableMoveToSettings scanTableMoveToSettings);
        ScanTablePosition GetCurrentPosition();
        (double RangeX, double RangeY, double RangeZ) GetRange();
        ElvoTraControlScanTableMovingMode GetScanTableMovingMode();
        event Action OnScanTableMovingModeChanged;
        /// <summary>
        /// Calling this without an argument selects Multiple, as in IWITecControlPositioningXY.
        /// </summary>
        Task SetListenModeXY(Positioner.ListenPositionerXYMode mode = Positioner.ListenPositionerXYMode.Multiple);
    }
}
