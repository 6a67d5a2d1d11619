/*
 * Simulates a three-axis scan table in memory. It validates targets against ranges centred on zero
 * and can delay each move in proportion to the distance travelled. MoveTo, MoveToXY, MoveToXYZ and
 * MoveToZ all pass into one private moveTo. That method validates every requested axis, counts
 * itself as a pending move, waits if SimulateDelay is set, writes the new coordinates and then
 * raises OnPositionChanged once. LockAxes and UnlockAxes keep per-axis lock flags under the
 * instance monitor.
 */
using System;
using System.Threading.Tasks;
using ElvoTra.Base;

namespace ElvoTra.COM.ScanTable
{
    public class ElvoTraControlScanTableDummyVM : VMBase
    {
        /// <summary>
        /// Full travel per axis, centred on zero, so the default 200 allows -100 to +100 (see
        /// verifyParameterIsInRange).
        /// </summary>
        public double RangeX { get; } = 200;
        public double RangeY { get; } = 200;
        public double RangeZ { get; } = 20;

        private double x;
        private double y;
        private double z;

        private bool simulateDelay;

        private bool moving;
        
        private ElvoTraControlScanTableMovingMode scanTableMovingMode = ElvoTraControlScanTableMovingMode.ZByMicroscope;
        
        private bool xLocked;
        private bool yLocked;
        private bool zLocked;
        /// <summary>
        /// Number of moveTo calls now between addMover and removeMover; Moving is true while it is
        /// above zero.
        /// </summary>
        private int movingThreadsCounter;
        
        /// <summary>
        /// Carries no arguments, so listeners must re-read X, Y and Z; it fires on setter changes,
        /// after each completed move and on a moving-mode change.
        /// </summary>
        public event Action OnPositionChanged;

        /// <summary>
        /// Either argument may be null, which leaves the position at zero or the ranges at the
        /// default 200/200/20.
        /// </summary>
        public ElvoTraControlScanTableDummyVM(ScanTablePosition aScanTablePosition = null,
            ScanTableRange aScanTableRange = null, bool aSimulateDelay = false)
        {
            if (aScanTablePosition != null)
            {
                this.X = aScanTablePosition.X;
                this.Y = aScanTablePosition.Y;
                this.Z = aScanTablePosition.Z;
            }

            if (aScanTableRange != null)
            {
                this.RangeX = aScanTableRange.RangeX;
                this.RangeY = aScanTableRange.RangeY;
                this.RangeZ = aScanTableRange.RangeZ;
            }

            this.SimulateDelay = aSimulateDelay;
        }

        public double X
        {
            get { return x; }
            set
            {
                // Equality guard: writing the current value raises neither PropChanged nor
                // OnPositionChanged.
                if (x != value)
                {
                    x = value;
                    PropChanged(nameof(X));
                    positionChanged();
                }
            }
        }
        public double Y
        {
            get { return y; }
            set
            {
                if (y != value)
                {
                    y = value;
                    PropChanged(nameof(Y));
                    positionChanged();
                }
            }
        }

        public double Z
        {
            get { return z; }
            set
            {
                if (z != value)
                {
                    z = value;
                    PropChanged(nameof(Z));
                    positionChanged();
                }
            }
        }

        private void positionChanged()
        {
            this.OnPositionChanged?.Invoke();
        }
        
        public bool SimulateDelay
        {
            get { return simulateDelay; }
            set
            {
                if (simulateDelay != value)
                {
                    simulateDelay = value;
                    PropChanged(nameof(SimulateDelay));
                }
            }
        }
        
        public bool Moving
        {
            get { return moving; }
            private set
            {
                if (moving != value)
                {
                    moving = value;
                    PropChanged(nameof(Moving));
                }
            }
        }
        
        public ElvoTraControlScanTableMovingMode ScanTableMovingMode
        {
            get => scanTableMovingMode;
            set
            {
                if (scanTableMovingMode != value)
                {
                    scanTableMovingMode = value;
                    PropChanged(nameof(ScanTableMovingMode));
                    // A mode change is also reported as a position change, so position listeners
                    // refresh.
                    positionChanged();
                }
            }
        }

        public bool XLocked
        {
            get { return xLocked; }
            set
            {
                if (xLocked != value)
                {
                    xLocked = value;
                    PropChanged(nameof(XLocked));
                }
            }
        }
       
        public bool YLocked
        {
            get { return yLocked; }
            set
            {
                if (yLocked != value)
                {
                    yLocked = value;
                    PropChanged(nameof(YLocked));
                }
            }
        }
        
        public bool ZLocked
        {
            get { return zLocked; }
            set
            {
                if (zLocked != value)
                {
                    zLocked = value;
                    PropChanged(nameof(ZLocked));
                }
            }
        }

        /// <summary>
        /// Synchronized locks on this instance, so LockAxes, UnlockAxes, addMover and removeMover
        /// cannot run at the same time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public bool LockAxes(bool xAxis, bool yAxis, bool zAxis)
        {
            // All requested axes are checked before any is set, so the call is all-or-nothing.
            // Asking for X and Z while Z is held returns false and leaves X unlocked. With all
            // three arguments false it returns true and changes nothing.
            if (xAxis && XLocked)
            {
                return false;
            }
            if (yAxis && YLocked)
            {
                return false;
            }
            if (zAxis && ZLocked)
            {
                return false;
            }
            
            if (xAxis)
            {
                XLocked = true;
            }
            if (yAxis)
            {
                YLocked = true;
            }
            if (zAxis)
            {
                ZLocked = true;
            }
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void UnlockAxes(bool xAxis, bool yAxis, bool zAxis)
        {
            if (xAxis)
            {
                XLocked = false;
            }
            if (yAxis)
            {
                YLocked = false;
            }
            if (zAxis)
            {
                ZLocked = false;
            }
        }

        public async Task MoveTo(ScanTableMoveToSettings settings)
        {
            // With no axis selected the call returns before any logging, validation or change to
            // Moving.
            if (!settings.UseX && !settings.UseY && !settings.UseZ)
            {
                return;
            }
            
            // Unselected axes become null, which moveTo treats as "leave this axis where it is";
            // their coordinates in settings are ignored.
            double? x = settings.UseX ? (double?)settings.X : null;
            double? y = settings.UseY ? (double?)settings.Y : null;
            double? z = settings.UseZ ? (double?)settings.Z : null;
            
            await moveTo(x, y, z);
        }

        public Task MoveToXY(double aX, double aY)
        {
            return moveTo(aX, aY, null);
        }

        public Task MoveToXYZ(double aX, double aY, double aZ)
        {
            return moveTo(aX, aY, aZ);
        }

        public Task MoveToZ(double aZ)
        {
            return moveTo(null, null, aZ);
        }

        private async Task moveTo(double? moveToX, double? moveToY, double? moveToZ)
        {
            Logger.LogInvoke(new { moveToX, moveToY, moveToZ});

            // Every given axis is validated before addMover. An out-of-range target therefore
            // throws ArgumentOutOfRangeException with the counter and position untouched, and no
            // axis moves even if the other axes were valid.
            if (moveToX != null)
            {
                verifyParameterIsInRange("X Axis", (double)moveToX, RangeX);
            }

            if (moveToY != null)
            {
                verifyParameterIsInRange("Y Axis", (double)moveToY, RangeY);
            }

            if (moveToZ != null)
            {
                verifyParameterIsInRange("Z Axis", (double)moveToZ, RangeZ);
            }

            addMover();

            if (SimulateDelay)
            {
                // The delay depends on the straight-line distance over the given axes only. From
                // (0,0) to (30,40) the distance is sqrt(900+1600)=50, and 50/300*2000 ≈ 333 ms, so
                // 300 units take 2 s. A zero-length move skips the delay.
                var diffs = new System.Collections.Generic.List<double>();
                if (moveToX != null)
                {
                    diffs.Add(X - (double) moveToX);
                }

                if (moveToY != null)
                {
                    diffs.Add(Y - (double) moveToY);
                }

                if (moveToZ != null)
                {
                    diffs.Add(Z - (double) moveToZ);
                }

                double sum = 0;
                diffs.ForEach(p => sum += p * p);

                var movement = Math.Sqrt(sum);

                var time = movement / 300.0 * 2000;
                if (time > 0)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(time));
                }
            }

            // The fields are written directly, not through the setters. Changed is raised for each
            // given axis even when its value is unchanged, and OnPositionChanged fires once at the
            // end instead of once per axis.
            if (moveToX != null)
            {
                this.x = (double) moveToX;
                Changed(nameof(X));
            }

            if (moveToY != null)
            {
                this.y = (double) moveToY;
                Changed(nameof(Y));
            }

            if (moveToZ != null)
            {
                this.z = (double) moveToZ;
                Changed(nameof(Z));
            }

            // Runs before the final notification, so an OnPositionChanged listener already sees
            // Moving false unless another move is still pending.
            removeMover();

            positionChanged();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void addMover()
        {
            // With overlapping moves, the first sets the counter to 1 and Moving to true, and a
            // second raises it to 2. Moving stays true until the last move brings the counter back
            // to 0.
            movingThreadsCounter++;
            if (!Moving)
            {
                Moving = true;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void removeMover()
        {
            movingThreadsCounter--;
            if (movingThreadsCounter == 0)
            {
                Moving = false;
            }
        }

        private void verifyParameterIsInRange(string name, double value, double range)
        {
            // The range is split evenly around zero: with RangeZ 20 the valid span is -10 to +10,
            // so 10 passes and 10.01 throws.
            if (Math.Abs(value) > range / 2.0)
            {
                throw new ArgumentOutOfRangeException(name + " is out of Range. Valid Range: -" + (range / 2.0) +
                                                      " - +" + (range / 2.0));
            }
        }
    }
}
