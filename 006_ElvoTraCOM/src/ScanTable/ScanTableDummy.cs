/*
 * Implements IScanTable over a view-model dummy instead of COM parameters. Moves, ranges,
 * positions and the moving mode are passed straight through to the dummy. This class remembers
 * which axes it locked so that UnlockAxes can hand the same set back. A PropertyChanged handler
 * turns changes of the dummy's moving mode into the interface event.
 */
using System;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.COM.ScanTable
{
    public class ScanTableDummy : VMBase, IScanTable
    {
        private readonly ElvoTraControlScanTableDummyVM dummy;
        /// <summary>
        /// Axes locked through this instance; any true flag blocks a further LockAxes until
        /// UnlockAxes clears all three.
        /// </summary>
        private bool xLocked;
        private bool yLocked;
        private bool zLocked;

        public ScanTableDummy(ElvoTraControlScanTableDummyVM aDummy)
        {
            dummy = aDummy;
            dummy.PropertyChanged += Dummy_PropertyChanged;
        }

        private void Dummy_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only moving-mode changes are forwarded; other property changes of the dummy are
            // ignored.
            if (e.PropertyName == nameof(dummy.ScanTableMovingMode))
            {
                onScanTableMovingModeChanged?.Invoke();
            }
        }

        private event Action onScanTableMovingModeChanged;
        event Action IScanTable.OnScanTableMovingModeChanged
        {
            add { onScanTableMovingModeChanged += value; }
            remove { onScanTableMovingModeChanged -= value; }
        }
        ScanTablePosition IScanTable.GetCurrentPosition()
        {
            return new ScanTablePosition(dummy.X, dummy.Y, dummy.Z);
        }

        (double RangeX, double RangeY, double RangeZ) IScanTable.GetRange()
        {
            return (dummy.RangeX, dummy.RangeY, dummy.RangeZ);
        }

        Task IScanTable.MoveTo(ScanTableMoveToSettings settings)
        {
            return dummy.MoveTo(settings);
        }

        Task IScanTable.MoveToXY(double x, double y)
        {
            return dummy.MoveToXY(x, y);
        }

        Task IScanTable.MoveToXYZ(double x, double y, double z)
        {
            return dummy.MoveToXYZ(x, y, z);
        }

        Task IScanTable.MoveToZ(double z)
        {
            return dummy.MoveToZ(z);
        }

        bool IScanTable.LockAxes(bool xAxis, bool yAxis, bool zAxis)
        {
            Logger.LogWithCall();
            if (xLocked || yLocked || zLocked)
            {
                throw new ScanTableException("Axes already locked");
            }

            // The flags are taken over only when the dummy accepts the lock, and a refusal returns
            // false with nothing recorded.
            if (dummy.LockAxes(xAxis, yAxis, zAxis))
            {
                xLocked = xAxis;
                yLocked = yAxis;
                zLocked = zAxis;
                return true;
            }
            return false;
        }

        void IScanTable.UnlockAxes()
        {
            Logger.LogWithCall();
            // The recorded flags are passed so that the dummy releases exactly the axes locked
            // here; with nothing locked, all three are false.
            dummy.UnlockAxes(xLocked, yLocked, zLocked);
            xLocked = false;
            yLocked = false;
            zLocked = false;
        }

        Task IScanTable.SetListenModeXY(ElvoTra.COM.Positioner.ListenPositionerXYMode mode)
        {
            Logger.LogWithCall();
            // The listen mode has no effect on the dummy, so the call only logs and completes at
            // once.
            return Task.CompletedTask;
        }

        ElvoTraControlScanTableMovingMode IScanTable.GetScanTableMovingMode()
        {
            return dummy.ScanTableMovingMode;
        }
    }
}
