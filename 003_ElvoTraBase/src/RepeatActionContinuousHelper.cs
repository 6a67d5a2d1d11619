/*
 * Runs a periodic loop on one dedicated thread. Start signals the thread, which calls the init
 * function and, if it returns true, calls the continuous function repeatedly every updateTimeMs
 * until that function returns false or Stop is called. Trigger cuts the current wait short so the
 * next call happens at once. During the loop the helper subscribes to the main-thread watchdog; a
 * reported freeze stops the loop and calls the timeout action. The stop action runs after each
 * loop that init allowed to start. Dispose stops the loop, cancels the token and joins the thread.
 */
using System;
using System.Threading;

namespace ElvoTra.Base
{
  public class RepeatActionContinuousHelper : IRepeatActionContinuousHelper, IDisposable
  {
    #region Fields

    private readonly Func<bool> initAction;
    private readonly Func<bool> continuousAction;
    private readonly Action stopAction;
    private readonly Action timeoutAction;
    private readonly int updateTimeMs;

    private readonly IExtendedLogger logger;
    private readonly IMainThreadWatchdog watchdog;

    private readonly Thread repeatCommandThread;
    private readonly CancellationTokenSource cts;
    private readonly AutoResetEvent startContinuousActionEvent = new AutoResetEvent(false);
    /// <summary>
    /// It is a manual-reset event, so a stop stays in effect until the next Start resets it.
    /// </summary>
    private readonly ManualResetEvent stopContinuousActionEvent = new ManualResetEvent(false);
    private readonly AutoResetEvent updateValuesEvent = new AutoResetEvent(false);

    private readonly object runningLockObject = new object();

    #endregion


    #region Constructors

    public RepeatActionContinuousHelper(Func<bool> aInitAction, Func<bool> aContinuousAction, Action aStopAction, Action aTimeoutAction, int aUpdateTimeMs, string aName, IMainThreadWatchdog aWatchdog, IExtendedLogger aLogger)
    {
      watchdog = aWatchdog;
      logger = aLogger;
      logger.SetIdentifierName(aName);

      initAction = aInitAction;
      continuousAction = aContinuousAction;
      stopAction = aStopAction;
      timeoutAction = aTimeoutAction;
      updateTimeMs = aUpdateTimeMs;

      cts = new CancellationTokenSource();
      repeatCommandThread = new Thread(movingThreadFunction);
      repeatCommandThread.Name = "RepeatActionContinuousHelper Thread";
      repeatCommandThread.Start();
    }

    #endregion


    #region IRepeatActionContinuousHelper

    public void Start()
    {
      start();
    }

    public void Trigger()
    {
      updateValuesEvent.Set();
    }

    public void Stop()
    {
      stop();
    }

    #endregion


    #region Private Methods

    private void movingThreadFunction()
    {
      try
      {
        while (true)
        {
          WaitHandle.WaitAny(new WaitHandle[] { cts.Token.WaitHandle, startContinuousActionEvent });
          if (cts.IsCancellationRequested)
          {
            return;
          }
          // A false result from init skips the loop and the stop action, and the thread goes back
          // to waiting for the next start.
          if (initAction())
          {
            watchdog.WatchdogEvent += watchdogEvent;
            try
            {

            while (!stopContinuousActionEvent.WaitOne(0))
            {
              var startTime = DateTime.Now;
              if (!continuousAction())
              {
                break;
              }
              // The time spent in the action is deducted to keep the period near updateTimeMs;
              // with 100 ms and a 30 ms action it waits at most 70 ms, and not at all if the
              // action took 100 ms or more.
              var runningTimeMs = (int)(DateTime.Now - startTime).TotalMilliseconds;
              if (runningTimeMs < updateTimeMs)
              {
                // Trigger or Stop ends this wait early; a trigger set earlier is consumed here by
                // the auto-reset event.
                WaitHandle.WaitAny(new WaitHandle[] { updateValuesEvent, stopContinuousActionEvent }, updateTimeMs - runningTimeMs);
              }
            }
            }
            finally
            {
              watchdog.WatchdogEvent -= watchdogEvent;
              stopAction();
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception from the callbacks ends the thread for good, so later Start calls have no
        // effect.
        logger.Log($"Unexpected Exception in movingThreadFunction: {ex.ToString()}", LogLevel.Error, nameof(movingThreadFunction));
      }
    }

    private void start()
    {
      lock (runningLockObject)
      {
        stopContinuousActionEvent.Reset();
        // A trigger raised before Start is dropped so it does not shorten the first wait.
        updateValuesEvent.Reset();
        startContinuousActionEvent.Set();
      }
    }

    private void stop()
    {
      lock (runningLockObject)
      {
        // Clearing the start event drops a Start that the thread has not picked up yet.
        startContinuousActionEvent?.Reset();
        updateValuesEvent?.Reset();
        stopContinuousActionEvent?.Set();
      }
    }

    private void watchdogEvent()
    {
      stop();
      // The loop is stopped before the timeout action runs, so that action runs while the loop is
      // ending or has ended.
      timeoutAction();
    }

    #endregion


    #region IDisposable

    public void Dispose()
    {
      stop();

      cts.Cancel();
      repeatCommandThread?.Join();
      cts.Dispose();
      updateValuesEvent?.Dispose();
      startContinuousActionEvent?.Dispose();
      stopContinuousActionEvent?.Dispose();
    }

    #endregion
  }
}
