/*
 * Runs caller-supplied actions one at a time on a single dedicated worker thread created in the
 * constructor. Each Run overload claims the busy flag under a lock, resets the finished event,
 * stores the action and signals startEvent. The thread then wakes, runs the action and repeats it
 * as long as the optional re-trigger function returns true. taskFinishedEvent is set whenever the
 * busy flag drops, so Wait blocks until the current job and its repeats end. Dispose cancels the
 * token, which wakes an idle thread or stops a busy one after its current pass, then joins the
 * thread before freeing the handles.
 */
using System;
using System.Threading;

namespace ElvoTra.Base
{
  public class ElvoTraTask : IDisposable, IWITecTask
  {
    #region Fields

    private readonly object isRunningLockObject = new object();
    private readonly CancellationTokenSource cts = new CancellationTokenSource();
    private readonly AutoResetEvent startEvent = new AutoResetEvent(false);
    /// <summary>
    /// It starts signalled, so Wait returns at once when no job was ever started.
    /// </summary>
    private readonly ManualResetEvent taskFinishedEvent = new ManualResetEvent(true);
    private readonly Thread workerThread;
    private readonly IExtendedLogger logger;

    private bool isRunning;
    private Action runningAction;
    private Func<bool> reTriggerAction;

    #endregion


    #region Constructors
    
    public ElvoTraTask(string aName, IExtendedLogger aLogger)
    {
      logger = aLogger;
      logger.SetIdentifierName(aName);
      workerThread = new Thread(threadFunction) { Name = aName };
      workerThread.Start();
    }

    #endregion


    #region IWITecTask

    void IWITecTask.Run(Action aAction)
    {
      lock (isRunningLockObject)
      {
        if (isRunning)
        {
          // Only one job runs at a time; a second Run before the first has finished throws instead
          // of queuing.
          throw new Exception("IWITecTask already running");
        }
        isRunning = true;
        taskFinishedEvent.Reset();
      }
      // The action is stored before startEvent is set, so the worker finds it when it wakes.
      runningAction = aAction;
      reTriggerAction = null;
      startEvent.Set();
    }

    void IWITecTask.Run(Action aAction, Func<bool> aReTriggerAction)
    {
      lock (isRunningLockObject)
      {
        if (isRunning)
        {
          throw new Exception("IWITecTask already running");
        }
        isRunning = true;
        taskFinishedEvent.Reset();
      }
      runningAction = aAction;
      reTriggerAction = aReTriggerAction;
      startEvent.Set();
    }

    void IWITecTask.Run(Action<CancellationToken> aAction)
    {
      lock (isRunningLockObject)
      {
        if (isRunning)
        {
          throw new Exception("IWITecTask already running");
        }
        isRunning = true;
        taskFinishedEvent.Reset();
      }
      // The wrapper passes the token of this object's own source, so the action is only cancelled
      // by Dispose.
      runningAction = () => {
                              aAction(cts.Token);
                            };
      reTriggerAction = null;
      startEvent.Set();
    }

    bool IWITecTask.IsRunning()
    {
      lock (isRunningLockObject)
      {
        return isRunning;
      }
    }

    void IWITecTask.Wait()
    {
      taskFinishedEvent.WaitOne();
    }

    #endregion


    #region Private Methods

    private void threadFunction()
    {
      while (true)
      {
        // Blocks until Dispose cancels or a Run call signals a start; the auto-reset event clears
        // itself when it wakes the thread.
        WaitHandle.WaitAny(new WaitHandle[] { cts.Token.WaitHandle, startEvent });

        if (cts.IsCancellationRequested)
        {
          isRunning = false;
          return;
        }

        bool repeat = true;
        while (repeat)
        {
          try
          {
            if (runningAction == null)
            {
              throw new Exception("runningAction == null");
            }
            runningAction();
          }
          catch (Exception ex)
          {
            logger.Log($"Unexpected Exception in running action in thread \"{workerThread.Name}\": {ex.ToString()}", LogLevel.Error, nameof(threadFunction));
          }

          lock (isRunningLockObject)
          {
            try
            {
              // The re-trigger is evaluated under the lock that Run also takes, so no new Run can
              // start between the decision to stop and the setting of the finished event.
              if ((reTriggerAction == null) || !reTriggerAction())
              {
                isRunning = false;
              }
            }
            catch (Exception ex)
            {
              logger.Log($"Unexpected Exception in retrigger action in thread \"{workerThread.Name}\": {ex.ToString()}", LogLevel.Error, nameof(threadFunction));
              isRunning = false;
            }
            if (!isRunning)
            {
              taskFinishedEvent.Set();
            }
            repeat = isRunning;
          }

          // Cancellation is checked after each pass, so a repeating job ends after its current
          // action even if the re-trigger still returns true.
          if (cts.IsCancellationRequested)
          {
            isRunning = false;
            taskFinishedEvent.Set();
            return;
          }
        }
      } //while(true)
    }

    #endregion


    #region IDisposable

    public void Dispose()
    {
      cts.Cancel();
      // Join waits for a running action to return, so Dispose can block for as long as that action
      // takes.
      workerThread.Join();
      cts.Dispose();
      startEvent.Dispose();
      taskFinishedEvent.Dispose();
    }

    #endregion
  }
}
