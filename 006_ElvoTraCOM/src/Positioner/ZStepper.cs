/*
 * Drives the Z stepper through control parameters. MoveTo requires a lock from Lock, checks the
 * target against limits derived from the maximum travel, writes the target, and polls the reported
 * position until it is within tolerance or stops changing. The lock is a token from the shared
 * parameter locker on the set-position parameter. Unlock disposes and clears that token, so MoveTo
 * after Unlock throws ZStepperNotLockedException.
 */
namespace ElvoTra.COM.Positioner
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using ElvoTra.Base;
    using ElvoTra.COM.Client;

    public class ZStepper : IZStepper
    {
        private readonly TimeSpan positionPollInterval = TimeSpan.FromMilliseconds(100);

        private readonly IWITecControlParameterLocker parameterLocker;
        private readonly ICOMFloatParameter getZPositionParameter;
        private readonly ICOMFloatParameter setZPositionParameter;
        private readonly ICOMFloatParameter zLimitsParameter;

        private IDisposable lockToken;

        public ZStepper(IWITecControlParameters comParameters, IWITecControlParameterLocker aParameterLocker)
        {
            parameterLocker = aParameterLocker;
            setZPositionParameter = comParameters.GetFloatParameter("UserParameters|ScanTable|PositionMicroscopeZ");
            getZPositionParameter = comParameters.GetFloatParameter("Status|Software|SamplePositioner|CurrentPositionZ");
            zLimitsParameter = comParameters.GetFloatParameter("UserParameters|HardwareConstraints|MaximumZStepperTravel");
        }

        bool IZStepper.Lock()
        {
            try
            {
                lockParameter();
            }
            catch (ParameterLockerException)
            {
                // A lock that cannot be taken surfaces as ParameterLockerException and becomes
                // false; other exceptions propagate.
                return false;
            }
            
            return true;
        }

        void IZStepper.Unlock()
        {
            lockToken?.Dispose();
            lockToken = null;
        }

        async Task IZStepper.MoveTo(double zPosition, CancellationToken ct)
        {
            Logger.LogInvoke(new { zPosition });
            
            verifyLocked();
            verifyInsideLimits(zPosition);

            // Written only after both checks pass, so a failing check leaves the stepper's target
            // untouched.
            setZPositionParameter.SetValue(zPosition);

            await waitForMovingFinished(zPosition, ct);
            
            Logger.LogFinished();
        }

        double IZStepper.GetCurrentZPosition()
        {
            return getCurrentZPosition();
        }

        ZStepperLimits IZStepper.GetLimits()
        {
            return getLimits();
        }
        
        private ZStepperLimits getLimits()
        {
            var maxZStepperTravel = zLimitsParameter.GetValue();

            // The range is centred on zero: a maximum travel of 200 gives limits of -100 to 100.
            return new ZStepperLimits(-maxZStepperTravel/2, maxZStepperTravel/2);
        }

        private void verifyLocked()
        {
            if (lockToken == null)
            {
                throw new ZStepperNotLockedException();
            }
        }

        private void verifyInsideLimits(double zPosition)
        {
            var limits = getLimits();
            
            if (!limits.IsInRange(zPosition))
            {
                throw new ZStepperPositionOutOfLimitsException(zPosition, limits);
            }
        }

        private async Task waitForMovingFinished(double zPosition, CancellationToken ct)
        {
            var positionNotChangedCounter = 0;
            var lastZ = 0.0;

            while (true)
            {
                var actualZPosition = getCurrentZPosition();
                
                // Counts consecutive polls that return exactly the same reading; any change resets
                // the count.
                if (lastZ == actualZPosition)
                {
                    positionNotChangedCounter++;
                }
                else
                {
                    positionNotChangedCounter = 0;
                }

                // Five unchanged readings in a row, about half a second at the 100 ms poll
                // interval, end the wait with an exception that carries the target and the last
                // reading.
                if (positionNotChangedCounter >= 5)
                {
                    throw new ZStepperPositionNotReachedException(zPosition, actualZPosition);
                }

                lastZ = actualZPosition;

                // A reading within 0.02 of the target ends the wait; a target of 10.00 accepts
                // 9.98 to 10.02.
                if (Math.Abs(zPosition - actualZPosition) <= 0.02)
                {
                    break;
                }

                // Cancellation throws from the delay; the target written earlier is not withdrawn.
                await Task.Delay(positionPollInterval, ct).ConfigureAwait(false);
            }
        }

        private double getCurrentZPosition()
        {
            return getZPositionParameter.GetValue();
        }

        private void lockParameter()
        {
            lockToken = parameterLocker.LockParameter(setZPositionParameter);
        }
    }
}
