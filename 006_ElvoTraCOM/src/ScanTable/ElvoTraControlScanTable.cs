/*
 * Controls the scan table through COM parameters: it writes X, Y and Z set points, reads the
 * sensor channels back and waits until the readings settle within tolerance. Callers first lock
 * the axes they intend to move. A move then checks those locks, the cached axis ranges and the
 * per-axis moving flags before writing, and it polls until the position is stable or a timeout
 * ends it. Changes of the remote moving mode are forwarded as the interface's event, and Dispose
 * detaches that handler and releases the position parameters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM.Client;
using ElvoTra.COM.Positioner;

namespace ElvoTra.COM.ScanTable
{
    public class ElvoTraControlScanTable : IScanTable, IDisposable
    {
        private readonly IWITecControlParameters parameters;
        private readonly IWITecControlParameterLocker parameterLocker;
        private ICOMFloatParameter setXParameter;
        private ICOMFloatParameter setYParameter;
        private ICOMFloatParameter setZParameter;
        private ICOMFloatParameter getXParameter;
        private ICOMFloatParameter getYParameter;
        private ICOMFloatParameter getZParameter;
        private ICOMEnumParameter getScanTableMovingMode;
        private ICOMEnumParameter listenMode;
        /// <summary>
        /// Full travel per axis, read once at construction; allowed set points span from minus half
        /// to plus half of this value.
        /// </summary>
        private double rangeX;
        private double rangeY;
        private double rangeZ;
        /// <summary>
        /// Records which axes the current lock token covers. throwIfAxisNotLocked consults these
        /// flags, and they are cleared together with the token.
        /// </summary>
        private bool xAxisLocked;
        private bool yAxisLocked;
        private bool zAxisLocked;
        private IDisposable axesLockToken;

        /// <summary>
        /// Allowed distance in either direction between a sensor reading and its set point for an
        /// axis to count as reached.
        /// </summary>
        private readonly double precision = 0.2;
        private TimeSpan waitForPositionReachedTimeout = TimeSpan.FromSeconds(5);
        private TimeSpan positionPollInterval = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Guard against overlapping moves of the same axis; setAxisMoving sets these before the
        /// writes, and the finally block in moveTo clears them.
        /// </summary>
        private bool xAxisMoving;
        private bool yAxisMoving;
        private bool zAxisMoving;

        public ElvoTraControlScanTable(IWITecControlParameters aParameters, IWITecControlParameterLocker aParameterLocker)
        {
            parameters = aParameters;
            parameterLocker = aParameterLocker;
            initialize();
            // Subscribed after initialize so that the parameter exists; Dispose removes the
            // handler again.
            getScanTableMovingMode.OnParameterChanged += GetScanTableMovingMode_OnParameterChanged;
        }

        private void GetScanTableMovingMode_OnParameterChanged()
        {
            onScanTableMovingModeChanged?.Invoke();
        }

        private void initialize()
        {
            setXParameter = parameters.GetFloatParameter("UserParameters|ScanTable|PositionX");
            setYParameter = parameters.GetFloatParameter("UserParameters|ScanTable|PositionY");
            setZParameter = parameters.GetFloatParameter("UserParameters|ScanTable|PositionZ");
            getXParameter = parameters.GetFloatParameter("Status|Hardware|Controller|DataChannels|XSensor");
            getYParameter = parameters.GetFloatParameter("Status|Hardware|Controller|DataChannels|YSensor");
            getZParameter = parameters.GetFloatParameter("Status|Hardware|Controller|DataChannels|ZSensor");
            listenMode = parameters.GetEnumParameter("UserParameters|ScanTable|Listen");
            getScanTableMovingMode = parameters.GetEnumParameter("UserParameters|ScanTable|MovingMode");

            var rangeXParameter = parameters.GetFloatParameter("UserParameters|HardwareConstraints|ScanTableXRange");
            var rangeYParameter = parameters.GetFloatParameter("UserParameters|HardwareConstraints|ScanTableYRange");
            var rangeZParameter = parameters.GetFloatParameter("UserParameters|HardwareConstraints|ScanTableZRange");

            // The ranges are read once and the range parameters are then released, so this
            // instance does not see later changes of the hardware constraints.
            rangeX = rangeXParameter.GetValue();
            rangeY = rangeYParameter.GetValue();
            rangeZ = rangeZParameter.GetValue();
            parameters.ReleaseParameter(rangeXParameter);
            parameters.ReleaseParameter(rangeYParameter);
            parameters.ReleaseParameter(rangeZParameter);
            Logger.Log("ScanTable Ranges: x:" + rangeX + ", y: " + rangeY + ", z:" + rangeZ, LogLevel.Info);
        }

        /// <summary>
        /// The interface event is implemented explicitly over this private event so that the
        /// parameter callback can raise it; with no subscribers, the null check makes raising it do
        /// nothing.
        /// </summary>
        private event Action onScanTableMovingModeChanged;
        event Action IScanTable.OnScanTableMovingModeChanged
        {
            add { onScanTableMovingModeChanged += value; }
            remove { onScanTableMovingModeChanged -= value; }
        }

        ElvoTraControlScanTableMovingMode IScanTable.GetScanTableMovingMode()
        {
            // The remote integer is cast directly, so the numbering of the local enum decides
            // which member is returned.
            return (ElvoTraControlScanTableMovingMode)getScanTableMovingMode.GetValue();
        }

        bool IScanTable.LockAxes(bool xAxis, bool yAxis, bool zAxis)
        {
            // Requesting no axis is a caller error, and a second lock before UnlockAxes is refused
            // with an exception, while a lock held elsewhere only returns false.
            if (!xAxis && !yAxis && !zAxis)
            {
                throw new ArgumentException("LockAxes called without any Axis to lock");
            }
            if (axesLockToken != null)
            {
                throw new ScanTableException("Axes already locked");
            }
            var parametersToLock = new List<ICOMParameter>();
            if (xAxis)
            {
                parametersToLock.Add(setXParameter);
            }

            if (yAxis)
            {
                parametersToLock.Add(setYParameter);
            }

            if (zAxis)
            {
                parametersToLock.Add(setZParameter);
            }

            try
            {
                // The axis flags are set only after the locker succeeded, so a failed lock leaves
                // every flag false and axesLockToken null.
                axesLockToken = parameterLocker.LockParameters(parametersToLock);
                xAxisLocked = xAxis;
                yAxisLocked = yAxis;
                zAxisLocked = zAxis;
                return true;

            }
            catch (ParameterLockerException)
            {
                return false;
            }
        }

        void IScanTable.UnlockAxes()
        {
            if (axesLockToken == null)
            {
                throw new ScanTableException("Can not unlock Axes as no Axis is locked");
            }

            axesLockToken.Dispose();
            axesLockToken = null;
            xAxisLocked = false;
            yAxisLocked = false;
            zAxisLocked = false;
        }


        ScanTablePosition IScanTable.GetCurrentPosition()
        {
            // The position comes from the sensor status channels, not from the set-point
            // parameters.
            var x = getXParameter.GetValue();
            var y = getYParameter.GetValue();
            var z = getZParameter.GetValue();
            return new ScanTablePosition(x, y, z);
        }

        (double RangeX, double RangeY, double RangeZ) IScanTable.GetRange()
        {
            return (rangeX, rangeY, rangeZ);
        }

        async Task IScanTable.MoveTo(ScanTableMoveToSettings settings)
        {
            // With no axis selected, the call returns at once and skips the lock and range checks.
            if (!settings.UseX && !settings.UseY && !settings.UseZ)
            {
                return;
            }

            // An unused axis becomes null, which moveTo treats as neither written nor waited on.
            double? x = (settings.UseX) ? (double?)settings.X : null;
            double? y = (settings.UseY) ? (double?)settings.Y : null;
            double? z = (settings.UseZ) ? (double?)settings.Z : null;
            await moveTo(x, y, z);
        }

        Task IScanTable.MoveToXY(double x, double y)
        {
            return moveTo(x, y, null);
        }

        Task IScanTable.MoveToXYZ(double x, double y, double z)
        {
            return moveTo(x, y, z);
        }

        Task IScanTable.MoveToZ(double z)
        {
            return moveTo(null, null, z);
        }

        Task IScanTable.SetListenModeXY(ListenPositionerXYMode mode)
        {
            Logger.LogWithCall();
            return executeAsyncLocked(() =>
            {
                listenMode.SetValue((int)mode);
            }, listenMode);
        }

        private async Task executeAsyncLocked(Action aAction, ICOMParameter parameter)
        {
            using (parameterLocker.LockParameter(parameter))
            {
                // The lock is held until the thread-pool work completes or throws.
                await Task.Run(aAction).ConfigureAwait(false);
            }
        }

        private async Task moveTo(double? x, double? y, double? z)
        {
            Logger.LogInvoke(new { x, y, z });
            var moveXAxis = x != null;
            var moveYAxis = y != null;
            var moveZAxis = z != null;
            // Lock and range checks run before any axis is marked as moving, so a rejected call
            // leaves no moving flag set.
            throwIfAxisNotLocked(moveXAxis, moveYAxis, moveZAxis);
            throwIfAnyOutOfRange(x, y, z);
            // Throws if an axis is already moving before any axis is marked, so no axis stays
            // marked although this call is outside the try.
            setAxisMoving(moveXAxis, moveYAxis, moveZAxis);

            try
            {
                // The set points are written on the thread pool, one after another in X, Y, Z
                // order.
                await Task.Run(() =>
                {
                    if (x != null)
                    {
                        setXParameter.SetValue((double)x);
                    }

                    if (y != null)
                    {
                        setYParameter.SetValue((double)y);
                    }

                    if (z != null)
                    {
                        setZParameter.SetValue((double)z);
                    }
                }).ConfigureAwait(false);

                await waitUntilPositionReached(x, y, z).ConfigureAwait(false);
            }
            finally
            {
                // Clearing runs after success, timeout and write failure alike, so a failed move
                // does not block later moves of the same axes.
                clearAxisMoving(moveXAxis, moveYAxis, moveZAxis);
            }

            Logger.LogFinished();
        }

        private async Task waitUntilPositionReached(double? x, double? y, double? z)
        {
            var scanTableStableCounter = 0;
            var startTime = DateTime.Now;
            // Each pass waits one interval before reading, so even a table already at the target
            // takes at least four intervals, about 400 ms, to return.
            while (DateTime.Now - startTime <= waitForPositionReachedTimeout)
            {
                await Task.Delay(positionPollInterval).ConfigureAwait(false);
                var anyNotReached = false;
                await Task.Run(() =>
                {
                    if (!isPositionReached(x, getXParameter) ||
                       !isPositionReached(y, getYParameter) ||
                       !isPositionReached(z, getZParameter))
                    {
                        anyNotReached = true;
                    }
                }).ConfigureAwait(false);

                // Any out-of-tolerance reading resets the count, so four consecutive in-tolerance
                // polls are needed; for example, readings in, in, out, in, in, in, in return on
                // the last one.
                if (anyNotReached)
                {
                    scanTableStableCounter = 0;
                }
                else
                {
                    scanTableStableCounter++;
                    if (scanTableStableCounter > 3)
                    {
                        return;
                    }
                }
            }

            // Reached when the 5 s window passes without four stable polls; the message uses the
            // Seconds component of the timeout.
            throw new ScanTablePositionNotReachedException(string.Format("Position not reached after: {0} seconds.", waitForPositionReachedTimeout.Seconds));
        }

        private bool isPositionReached(double? aPosition, ICOMFloatParameter getPositionParameter)
        {
            bool isInRange(double aValue, double aRequestedValue, double aVariance)
            {
                if (aValue < aRequestedValue - aVariance)
                {
                    return false;
                }
                if (aValue > aRequestedValue + aVariance)
                {
                    return false;
                }
                return true;
            }

            // A null axis is not being moved, so it always counts as reached.
            if (aPosition == null)
            {
                return true;
            }

            // Example: a set point of 10 with precision 0.2 accepts readings from 9.8 to 10.2
            // inclusive.
            return isInRange(getPositionParameter.GetValue(), (double)aPosition, precision);
        }

        private void throwIfAnyOutOfRange(double? x, double? y, double? z)
        {
            void checkAxisRange(double aValue, double aRange, string aAxisName)
            {
                // Example: a range of 100 allows -50 to 50 inclusive, and 50.1 throws before
                // anything is written.
                if (aValue < -aRange / 2 || aValue > aRange / 2)
                {
                    throw new ScanTablePositionOutOfRangeException(string.Format("Axis: {0}, Value: {1}, Range: -{2} - {3}", aAxisName, aValue, aRange / 2, aRange / 2));
                }
            }
            if (x != null)
            {
                checkAxisRange((double)x, rangeX, "X");
            }
            if (y != null)
            {
                checkAxisRange((double)y, rangeY, "Y");
            }
            if (z != null)
            {
                checkAxisRange((double)z, rangeZ, "Z");
            }
        }

        private void throwIfAxisNotLocked(bool useXAxis, bool useYAxis, bool useZAxis)
        {
            // Axes are checked in X, Y, Z order, so the exception names the first requested axis
            // that lacks a lock.
            if (useXAxis && !xAxisLocked)
            {
                throw new ScanTableAxisNotLockedException("X Axis not locked");
            }

            if (useYAxis && !yAxisLocked)
            {
                throw new ScanTableAxisNotLockedException("Y Axis not locked");
            }

            if (useZAxis && !zAxisLocked)
            {
                throw new ScanTableAxisNotLockedException("Z Axis not locked");
            }
        }

        private void setAxisMoving(bool xAxis, bool yAxis, bool zAxis)
        {
            // All checks run before any flag is set, so a conflict on one axis leaves the other
            // axes unmarked.
            if (xAxis && xAxisMoving)
            {
                throw new ScanTableException("X Axis already moving");
            }
            if (yAxis && yAxisMoving)
            {
                throw new ScanTableException("Y Axis already moving");
            }
            if (zAxis && zAxisMoving)
            {
                throw new ScanTableException("Z Axis already moving");
            }

            if (xAxis)
            {
                xAxisMoving = true;
            }
            if (yAxis)
            {
                yAxisMoving = true;
            }
            if (zAxis)
            {
                zAxisMoving = true;
            }
        }

        private void clearAxisMoving(bool xAxis, bool yAxis, bool zAxis)
        {
            if (xAxis)
            {
                xAxisMoving = false;
            }
            if (yAxis)
            {
                yAxisMoving = false;
            }
            if (zAxis)
            {
                zAxisMoving = false;
            }
        }


        public void Dispose()
        {
            // The handler is removed first so that no mode change is forwarded after the
            // parameters are released.
            getScanTableMovingMode.OnParameterChanged -= GetScanTableMovingMode_OnParameterChanged;
            parameters.ReleaseParameter(setXParameter);
            parameters.ReleaseParameter(setYParameter);
            parameters.ReleaseParameter(setZParameter);
            parameters.ReleaseParameter(getXParameter);
            parameters.ReleaseParameter(getYParameter);
            parameters.ReleaseParameter(getZParameter);
        }
    }
}
