/*
 * Follows the same contract as the thread-based continuous helper, but each Start launches a
 * long-running task only when none is running. A Start during a run sets a restart flag, so the
 * task loops again with a new cancellation source once the current run ends. Stop clears the
 * restart flag and cancels the current source; a watchdog freeze does the same and then calls the
 * timeout action. The running and restart flags are shared with the task under one lock, and
 * Dispose stops the loop and waits for the task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.Base
{
  public class RepeatActionContinuousHelperTask : IRepeatActionContinuousHelper, IDisposable
  {
    #region Fields

    private readonly Func<bool> initAction;
    private readonly Func<bool> continuousAction;
    private readonly Action stopAction;
    private readonly Action timeoutAction;
    private readonly int updateTimeMs;

    private readonly IMainThreadWatchdog watchdog;

    private Task repeatCommandTask;
    private CancellationTokenSource repeatCommandTaskCTS;
    private readonly AutoResetEvent updateValuesEvent = new AutoResetEvent(false);

    private readonly object runningLockObject = new object();

    private bool running;
    private bool restart;

    #endregion


    #region Constructors

    public RepeatActionContinuousHelperTask(Func<bool> aInitAction, Func<bool> aContinuousAction, Action aStopAction, Action aTimeoutAction, int aUpdateTimeMs, IMainThreadWatchdog aWatchdog)
    {
      watchdog = aWatchdog;

      initAction = aInitAction;
      continuousAction = aContinuousAction;
      stopAction = aStopAction;
      timeoutAction = aTimeoutAction;
      updateTimeMs = aUpdateTimeMs;
    }

    #endregion


    #region IRepeatActionContinuousHelper

    public void Start()
    {
      lock (runningLockObject)
      {
        if (running)
        {
          // The rerun only happens if the current loop ends without Stop, such as when the
          // continuous function returns false, because stop clears this flag.
          restart = true;
          return;
        }
        running = true;

        repeatCommandTaskCTS = new CancellationTokenSource();
        repeatCommandTask = new Task(() =>
        {
          try
          {
            movingThreadFunction();
          }
          catch
          {
            // On an exception the flags are reset so a later Start can launch a new task; the
            // rethrown exception surfaces at Dispose's Wait, where it is swallowed.
            watchdog.WatchdogEvent -= watchdogEvent;
            lock (runningLockObject)
            {
              restart = false;
              running = false;
            }
            throw;
          }
        }, TaskCreationOptions.LongRunning);
        repeatCommandTask.Start();
      }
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
      while (true)
      {
        if (repeatCommandTaskCTS == null)
        {
          throw new Exception("repeatCommandTaskCTS == null");
        }

        // A Stop issued before the task reaches this check skips init entirely.
        if (!repeatCommandTaskCTS.IsCancellationRequested && initAction())
        {
          watchdog.WatchdogEvent += watchdogEvent;
          try
          {
          var ct = repeatCommandTaskCTS.Token;
          while (!ct.IsCancellationRequested)
          {
            var startTime = DateTime.Now;
            if (!continuousAction())
            {
              break;
            }
            var runningTimeMs = (int)(DateTime.Now - startTime).TotalMilliseconds;
            // Same period rule as the thread variant: with a 100 ms period and a 30 ms action, the
            // wait lasts at most 70 ms.
            if (runningTimeMs < updateTimeMs)
            {
              WaitHandle.WaitAny(new WaitHandle[] { updateValuesEvent, ct.WaitHandle }, updateTimeMs - runningTimeMs);
            }
          }
          }
          finally
          {
            watchdog.WatchdogEvent -= watchdogEvent;
            stopAction();
          }
        }
        lock (runningLockObject)
        {
          if (restart)
          {
            restart = false;
            // A new source is needed because the old one may be cancelled; the next pass runs init
            // again.
            repeatCommandTaskCTS = new CancellationTokenSource();
          }
          else
          {
            // running is cleared under the same lock as the restart check, so a concurrent Start
            // either sets restart before this check or launches a new task after it.
            running = false;
            return;
          }
        }
      }
    }

    private void stop()
    {
      lock (runningLockObject)
      {
        restart = false;
        // Cancelling also wakes the wait in the loop through the token's wait handle.
        repeatCommandTaskCTS?.Cancel();
      }
    }

    private void watchdogEvent()
    {
      stop();
      timeoutAction();
    }

    #endregion


    #region IDisposable

    public void Dispose()
    {
      stop();
      try
      {
        repeatCommandTask?.Wait();
      }
      catch (AggregateException)
      {
      }
      repeatCommandTask = null;
      repeatCommandTaskCTS?.Dispose();
      updateValuesEvent.Dispose();
    }

    #endregion
  }
}
