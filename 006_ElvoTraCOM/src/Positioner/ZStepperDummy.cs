/*
 * Simulates a Z stepper in memory with fixed limits of -100 to 100. When the base class's
 * SimulateDelay is on, MoveTo waits in proportion to the distance before setting the bindable
 * ZPosition. Locking is delegated to the base class's doLock and unlock.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM.DummyView;

namespace ElvoTra.COM.Positioner
{
    public class ZStepperDummy : DummyBaseVM, IZStepper
    {
        private double zPosition;
        
        private readonly ZStepperLimits limits = new ZStepperLimits(-100, 100);

        public ZStepperDummy(bool aSimulateDelay = true)
        {
            SimulateDelay = aSimulateDelay;
        }
        public double ZPosition
        {
            get => zPosition;

            set
            {
                // Notifies only on an actual change, so a move to the current position raises no
                // PropChanged.
                if (zPosition != value)
                {
                    zPosition = value;
                    PropChanged();
                }
            }
        }

        #region IZStepper

        bool IZStepper.Lock()
        {
            return doLock();
        }
        
        double IZStepper.GetCurrentZPosition()
        {
            return zPosition;
        }

        ZStepperLimits IZStepper.GetLimits()
        {
            return limits;
        }

        private void verifyInsideLimits(double aZPosition)
        {
            if (!limits.IsInRange(aZPosition))
            {
                throw new ZStepperPositionOutOfLimitsException(aZPosition, limits);
            }
        }

        async Task IZStepper.MoveTo(double aZPosition, CancellationToken ct)
        {
            Logger.LogInvoke(new { aZPosition });

            if (SimulateDelay)
            {
                // The wait is the distance divided by 300 per second, so 0 to 150 takes 0.5 s;
                // cancellation throws before ZPosition changes.
                var distance = Math.Abs(zPosition - aZPosition);
                var speed = 300.0;
                await Task.Delay(TimeSpan.FromSeconds(distance / speed), ct);
            }
            
            ZPosition = aZPosition;
            
            Logger.LogFinished();
        }

        void IZStepper.Unlock()
        {
            unlock();
        }

        #endregion
    }
}
