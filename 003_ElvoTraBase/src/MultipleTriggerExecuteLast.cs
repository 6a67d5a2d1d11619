/*
 * Runs an async action on the WPF UI thread. When it is triggered again during a run, it cancels
 * the current run (unless cancellation is limited to Stop) and runs the action once more
 * afterwards, however many triggers arrived. State is kept in plain fields without locks, with
 * verifyCallerIsMainThread requiring every Trigger and Stop call to come from the main thread
 * outside unit tests. Stop cancels, suppresses the rerun and awaits a semaphore that Trigger's
 * finally block releases. The running state is mirrored into a view model and an event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.Base
{
  /// <summary>
  /// Start an async Task (void and without Return Value).
  /// If it is called for the 2nd, 3rd, ... time while it is still running, the async Task will be canceled, and after it is finished it will start a 2nd time.
  /// If it is called for the 4rd, 5th, ... time while it is still running, the async Task will only be rerun once.
  /// </summary>
  public class MultipleTriggerExecuteLast
  {
    private readonly Func<CancellationToken, Task> asyncActionWithCT;
    private readonly Func<Task> asyncAction;
    /// <summary>
    /// When true, extra triggers only queue a rerun and leave the current run's token untouched.
    /// </summary>
    private readonly bool cancelOnStopOnly;

    private bool unitTest;

    private bool running;
    private bool stopping;
    private bool restart;

    private CancellationTokenSource cts;
    private SemaphoreSlim waitForRunningFinished;

    public MultipleTriggerExecuteLast(Func<CancellationToken, Task> aAsyncAction, bool aCancelOnStopOnly = false)
    {
      asyncActionWithCT = aAsyncAction;
      cancelOnStopOnly = aCancelOnStopOnly;
    }

    public MultipleTriggerExecuteLast(Func<Task> aAsyncAction)
    {
      asyncAction = aAsyncAction;
    }

    public static MultipleTriggerExecuteLast CreateForUnitTest(Func<CancellationToken, Task> aAsyncAction)
    {
      return new MultipleTriggerExecuteLast(aAsyncAction, false) { unitTest = true };
    }

    public MultipleTriggerExecuteLastVM VM { get; } = new MultipleTriggerExecuteLastVM();

    public event Action<bool> OnIsRunningChangedMainThread;

    public bool IsRunning()
    {
      return running;
    }

    public void TriggerIfNotRunning()
    {
      if (!running)
      {
        Trigger();
      }
    }

    public async void Trigger()
    {
      verifyCallerIsMainThread();
      WPFHelper.EnsureSynchronizationContext();

      if (running)
      {
        // Any number of triggers during a run collapse into this one flag, so three triggers still
        // lead to at most one rerun.
        restart = true;
        if (!cancelOnStopOnly)
        {
          cts?.Cancel();
        }
        return;
      }

      VM.IsRunning = true;
      running = true;
      try
      {
        OnIsRunningChangedMainThread?.Invoke(running);
        do
        {
          // A fresh source is needed for each pass because a trigger may already have cancelled
          // the previous one.
          cts?.Dispose();
          cts = new CancellationTokenSource();
          restart = false;
          try
          {
            if (asyncAction != null)
            {
              // The token-less action cannot be cancelled, so a trigger only schedules a rerun
              // that starts after it completes.
              await asyncAction().ConfigureAwait(true);
            }
            else if (asyncActionWithCT != null)
            {
              await asyncActionWithCT(cts.Token).ConfigureAwait(true);
            }
          }
          catch (OperationCanceledException)
          {
            // do nothing
          }
        } while (restart && !stopping);
      }
      finally
      {
        running = false;
        VM.IsRunning = false;
        OnIsRunningChangedMainThread?.Invoke(false);
        // Releases a Stop call waiting for the run to end; the field is null when no Stop is
        // pending.
        waitForRunningFinished?.Release();
      }
    }

    public async Task Stop()
    {
      verifyCallerIsMainThread();

      if (!running)
      {
        return;
      }

      try
      {
        stopping = true;
        // The semaphore is created before cancelling so that Trigger's finally block finds it when
        // the run ends.
        waitForRunningFinished = new SemaphoreSlim(0);
        cts?.Cancel();
        restart = false;
        await waitForRunningFinished.WaitAsync().ConfigureAwait(true);
        waitForRunningFinished.Dispose();
        waitForRunningFinished = null;
      }
      finally
      {
        stopping = false;
      }
    }

    private void verifyCallerIsMainThread()
    {
      if (!unitTest && !System.Windows.Application.Current.Dispatcher.CheckAccess())
      {
        throw new Exception("Call is only allowed from MainThread");
      }
    }
  }

  public class MultipleTriggerExecuteLastVM : VMBase
  {
    private bool isRunning;

    public bool IsRunning
    {
      get => isRunning;
      set
      {
        if (isRunning != value)
        {
          isRunning = value;
          PropChanged(nameof(IsRunning));
        }
      }
    }
  }
}
