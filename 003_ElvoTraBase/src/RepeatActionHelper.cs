/*
 * Calls a caller-supplied function on a thread-pool task every 50 ms, passing a pass counter as a
 * double, until the function returns false, Stop cancels or an exception is thrown. Start is
 * ignored while busy. The busy flag is cleared in the task's finally block, so a new Start works
 * once the loop has ended. Dispose cancels and waits for the task.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.Base
{
  public class RepeatActionHelper : IDisposable
  {
    #region Fields

    private Task senderTask;

    private CancellationTokenSource cts;
    private Func<double, bool> doAction;
    private readonly int repeatMS;

    private readonly IExtendedLogger logger;

    private bool isBusy;
    private readonly object isBusyLockObject = new object();

    private int counter;

    #endregion


    #region Constructors

    public RepeatActionHelper(IExtendedLogger aLogger, string aName)
    {
      // The period is fixed and cannot be set through the constructor.
      repeatMS = 50;
      logger = aLogger;
      logger.SetIdentifierName(aName);
    }

    #endregion


    #region Properties

    public bool IsBusy => isBusy;

    #endregion


    #region Methods

    public void Start(Func<double, bool> aDoAction)
    {
      lock (isBusyLockObject)
      {
        if (isBusy)
        {
          return;
        }
        isBusy = true;
      }

      doAction = aDoAction;

      // The counter restarts at 0 on each Start and rises by one per completed pass, so with short
      // actions pass n starts about n × 50 ms after the first.
      counter = 0;

      cts?.Dispose();
      cts = new CancellationTokenSource();

      senderTask = Task.Run(() => taskFunction());
    }

    public void Stop()
    {
      cts?.Cancel();
    }

    #endregion


    #region Private Methods

    private void taskFunction()
    {
      try
      {
        var stopwatch = new Stopwatch();
        while (true)
        {
          stopwatch.Restart();
          if (doAction == null)
          {
            throw new Exception("doAction == null");
          }
          if (!doAction(counter))
          {
            break;
          }
          stopwatch.Stop();
          // The time spent in the action is deducted: a 20 ms action leaves a 30 ms wait, and an
          // action of 50 ms or more gives no wait, only a cancellation check.
          var timeToWait = repeatMS - (int)stopwatch.Elapsed.TotalMilliseconds;
          if (cts == null)
          {
            throw new Exception("cts == null");
          }
          if (timeToWait <= 0)
          {
            if (cts.Token.IsCancellationRequested)
            {
              return;
            }
          }
          else if (cts.Token.WaitHandle.WaitOne(timeToWait))
          {
            return;
          }

          counter++;
        }
      }
      catch (Exception ex)
      {
        logger.Log($"Unexcepted Exception in taskFunction: {ex.ToString()}", LogLevel.Error, nameof(taskFunction));
      }
      finally
      {
        lock (isBusyLockObject)
        {
          isBusy = false;
        }
      }
    }

    #endregion


    #region IDisposable

    public void Dispose()
    {
      if ((senderTask != null) && (cts != null))
      {
        cts.Cancel();
        try
        {
          senderTask.Wait();
        }
        catch (AggregateException ex) when (ex.InnerException is TaskCanceledException) { }
        senderTask = null;
        cts.Dispose();
        cts = null;
      }
    }

    #endregion
  }
}
