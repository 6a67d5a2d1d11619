/*
 * Simulates a sample positioner in memory for a view; CurrentPosition, IsLocked and SimulateDelay
 * are bindable properties that raise PropChanged. Lock succeeds only when the positioner is not
 * already locked. MoveTo either jumps straight to the target or, with SimulateDelay on, walks
 * there frame by frame and publishes each intermediate position.
 */
namespace ElvoTra.COM.Positioner
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using ElvoTra.Base;

    public class SamplePositionerDummy : VMBase, ISamplePositioner
    {
        private SamplePositionerPosition currentPosition;
        private bool isLocked;
        private bool simulateDelay;
        
        public SamplePositionerDummy(bool aSimulateDelay = false)
        {
            simulateDelay = aSimulateDelay;
        }

        #region Public Dummy Properties

        public SamplePositionerPosition CurrentPosition
        {
            get => currentPosition;
            // Unlike the other setters, this one notifies on every assignment, even when the
            // position is equal.
            set
            {
                currentPosition = value;
                PropChanged();
            }
        }

        public bool IsLocked
        {
            get => isLocked;

            set
            {
                if (isLocked != value)
                {
                    isLocked = value;
                    PropChanged();
                }
            }
        }

        public bool SimulateDelay
        {
            get => simulateDelay;

            set
            {
                if (simulateDelay != value)
                {
                    simulateDelay = value; 
                    PropChanged();
                }
            }
        }

        #endregion
        
        #region ISamplePositioner Members

        bool ISamplePositioner.Lock()
        {
            // Works as a test-and-set: a second Lock without an Unlock returns false and changes
            // nothing.
            if (IsLocked)
            {
                return false;
            }

            IsLocked = true;
            
            return true;
        }

        void ISamplePositioner.Unlock()
        {
            IsLocked = false;
        }

        SamplePositionerPosition ISamplePositioner.GetCurrentPosition()
        {
            return currentPosition;
        }

        async Task ISamplePositioner.MoveTo(SamplePositionerPosition position, CancellationToken ct)
        {
            Logger.LogInvoke(new {position});

            if (!simulateDelay)
            {
                CurrentPosition = position;
                Logger.LogFinished();
                return;
            }

            var fps = 25d;
            var speed = 400d; // in µm/s
            // At 400 per second and 25 frames per second, each 40 ms frame moves each axis by at
            // most 16. For example, X from 0 to 50 goes 16, 32, 48, 50.
            var step = speed / fps;

            while (true)
            {
                // SimulateDelay is read again every frame, so turning it off mid-move makes the
                // position jump to the target.
                if (!simulateDelay)
                {
                    CurrentPosition = position;
                    break;
                }
                
                var nextX = getNextPositionValue(position.X, currentPosition.X, step);
                var nextY = getNextPositionValue(position.Y, currentPosition.Y, step);
                
                // Cancellation throws from Task.Delay and leaves CurrentPosition at the last step
                // it reached.
                await Task.Delay(TimeSpan.FromSeconds(1 / fps), ct);
                
                CurrentPosition = new SamplePositionerPosition(nextX, nextY);

                // Exact equality is reached because getNextPositionValue snaps to the target once
                // it is within one step.
                if (nextX == position.X && nextY == position.Y)
                {
                    break;
                }
            }

            Logger.LogFinished();
        }
        
        #endregion
        
        #region Helper
        
        private static double getNextPositionValue(double targetPosition, double currentPosition, double step)
        {
            double nextPosition;

            // Moves one step towards the target, or lands exactly on it when the remaining
            // distance is at most one step, so the walk never overshoots.
            if (Math.Abs(currentPosition - targetPosition) > step)
            {
                if (currentPosition > targetPosition)
                {
                    nextPosition = currentPosition - step;
                }
                else
                {
                    nextPosition = currentPosition + step;
                }
            }
            else
            {
                nextPosition = targetPosition;
            }

            return nextPosition;
        }
        
        #endregion
    }
}
