/*
 * Drives the sample positioner through COM parameters: it writes absolute X and Y targets, fires a
 * move trigger and polls the current-position status until the target is reached, the stage stalls
 * or the caller cancels. A move requires a prior Lock, which locks both target parameters and both
 * triggers under one token that lockToken keeps until Unlock disposes it. Writing the targets is
 * retried on failure with growing delays. On a stall or a cancellation the stop trigger fires
 * before the exception leaves MoveTo.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM.Client;

namespace ElvoTra.COM.Positioner
{
    public class SamplePositioner : ISamplePositioner
    {
        private readonly IWITecControlParameterLocker parameterLocker;
        private readonly IWITecControlParameters comParameters;

        /// <summary>
        /// Non-null exactly while this instance holds the lock: Lock refuses a second lock, and
        /// MoveTo and Unlock throw SamplePositionerNotLockedException while it is null.
        /// </summary>
        private IDisposable lockToken;
        private ICOMFloatParameter absolutePositionXParameter;
        private ICOMFloatParameter absolutePositionYParameter;
        private ICOMFloatParameter currentPositionXParameter;
        private ICOMFloatParameter currentPositionYParameter;
        private ICOMStringParameter currentPositionZParameter;
        private ICOMTriggerParameter moveToPositionTrigger;
        private ICOMTriggerParameter stopDrivingTrigger;

        /// <summary>
        /// Wait between polls in waitForMovingFinished; with the stall limit of 5 unchanged
        /// readings, a stopped stage is detected after about half a second.
        /// </summary>
        private TimeSpan positionPollInterval = TimeSpan.FromMilliseconds(100);

        public SamplePositioner(IWITecControlParameters aParameters, IWITecControlParameterLocker aParameterLocker)
        {
            parameterLocker = aParameterLocker;
            comParameters = aParameters;
            initializeParameters();
        }

        bool ISamplePositioner.Lock()
        {
            if (lockToken != null)
            {
                return false;
            }

            try
            {
                lockToken = lockParameters();
                return true;
            }
            catch (ParameterLockerException)
            {
                // A lock held elsewhere is reported as false and leaves lockToken null, so Lock
                // can be tried again.
                return false;
            }
        }

        void ISamplePositioner.Unlock()
        {
            verifyLocked();
            lockToken.Dispose();
            lockToken = null;
        }

        async Task ISamplePositioner.MoveTo(SamplePositionerPosition position, System.Threading.CancellationToken ct)
        {
            Logger.LogInvoke(new { position });
            verifyLocked();
            await moveTo(position, ct).ConfigureAwait(false);
            Logger.LogFinished();
        }

        private void verifyLocked()
        {
            if (lockToken == null)
            {
                throw new SamplePositionerNotLockedException();
            }
        }

        SamplePositionerPosition ISamplePositioner.GetCurrentPosition()
        {
            var x = currentPositionXParameter.GetValue();
            var y = currentPositionYParameter.GetValue();

            return new SamplePositionerPosition(x, y);
        }

        private void initializeParameters()
        {
            absolutePositionXParameter = comParameters.GetFloatParameter("UserParameters|SamplePositioning|AbsolutePositionX");
            absolutePositionYParameter = comParameters.GetFloatParameter("UserParameters|SamplePositioning|AbsolutePositionY");
            moveToPositionTrigger = comParameters.GetTriggerParameter("UserParameters|SamplePositioning|GoToPositionWithoutQuery");
            stopDrivingTrigger = comParameters.GetTriggerParameter("UserParameters|SamplePositioning|StopDriving");
            currentPositionXParameter = comParameters.GetFloatParameter("Status|Software|SamplePositioner|CurrentPositionX");
            currentPositionYParameter = comParameters.GetFloatParameter("Status|Software|SamplePositioner|CurrentPositionY");
            currentPositionZParameter = comParameters.GetStringParameter("Status|Software|SamplePositioner|CurrentPositionZ");
        }

        /// <summary>
        /// Only the parameters this class writes or triggers are locked; the current-position
        /// status parameters are only read.
        /// </summary>
        private IDisposable lockParameters()
        {
            var parametersToLock = new List<ICOMParameter>();
            parametersToLock.Add(absolutePositionXParameter);
            parametersToLock.Add(absolutePositionYParameter);
            parametersToLock.Add(moveToPositionTrigger);
            parametersToLock.Add(stopDrivingTrigger);
            return parameterLocker.LockParameters(parametersToLock);
        }

        private async Task moveTo(SamplePositionerPosition pos, System.Threading.CancellationToken ct)
        {
            // Up to three retries follow a failed write, with delays of 100, 200 and 300 ms, and a
            // fourth failure is rethrown. If the Y write fails after X succeeded, the retry writes
            // both again.
            var retryCounter = 0;
            while (true)
            {
                try
                {
                    absolutePositionXParameter.SetValue(pos.X);
                    absolutePositionYParameter.SetValue(pos.Y);
                    break;
                }
                catch (Exception ex)
                {
                    if (retryCounter == 3)
                    {
                        throw;
                    }

                    retryCounter++;
                    Logger.Log("COM.SamplePositioner: moveTo failed (" + ex.Message + "), retry #" + retryCounter, LogLevel.Info);
                    await Task.Delay(100 * retryCounter).ConfigureAwait(false); //multiplies the wait time by the number of retries to make the retry wait times variable
                }
            }
            // The trigger fires only after both targets were written, so the move always goes to
            // the complete new XY position.
            moveToPositionTrigger.ExecuteTrigger();
            await waitForMovingFinished(ct).ConfigureAwait(false);
        }

        private async Task waitForMovingFinished(System.Threading.CancellationToken ct)
        {
            try
            {
                var positionNotChangedCounter = 0;
                // Because the last values start at 0, 0, a stage resting at the origin counts its
                // first reading as unchanged.
                double lastX = 0;
                double lastY = 0;
                while (true)
                {
                    // The target test reads the target parameters back and compares them with the
                    // status values. It runs before the stall check, so a reached target ends the
                    // loop and never counts as a stall.
                    if (isTargetPositionReached())
                    {
                        // The extra 100 ms pause after reaching the target also observes ct, so a
                        // cancellation during that pause still fires the stop trigger.
                        await Task.Delay(100, ct);
                        break;
                    }
                    var currentX = currentPositionXParameter.GetValue();
                    var currentY = currentPositionYParameter.GetValue();
                    if (lastX == currentX && lastY == currentY)
                    {
                        positionNotChangedCounter++;
                    }
                    else
                    {
                        positionNotChangedCounter = 0;
                    }
                    lastX = currentX;
                    lastY = currentY;
                    // Five consecutive identical readings, about 500 ms at the default interval,
                    // mean the stage stopped short. The stop trigger is fired before the exception
                    // so the drive is halted.
                    if (positionNotChangedCounter >= 5)
                    {
                        stopDrivingTrigger.ExecuteTrigger();
                        throw new SamplePositionerPositionNotReachedException("Requested Position not reached, check End Switches");
                    }
                    await Task.Delay(positionPollInterval, ct).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation arrives through Task.Delay observing ct, and the stage is told to
                // stop before the cancellation is passed on. The not-reached exception thrown
                // above is not caught here.
                stopDrivingTrigger.ExecuteTrigger();
                throw;
            }
        }

        private bool isTargetPositionReached()
        {
            var xDistance = Math.Abs(absolutePositionXParameter.GetValue() - currentPositionXParameter.GetValue());
            var yDistance = Math.Abs(absolutePositionYParameter.GetValue() - currentPositionYParameter.GetValue());
            // Both axes must be within 0.2 of their targets; for example, target 100 with the
            // stage at 100.15 passes, while 100.25 keeps polling.
            if (xDistance <= 0.2 && yDistance <= 0.2)
            {
                return true;
            }
            return false;
        }
    }
}
