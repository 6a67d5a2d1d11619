/*
 * Applies the same newest-value-wins scheme with a setter that returns Task<bool>, but the loop is
 * an async void method running on the caller's context instead of a thread-pool task.
 * setValueShouldStartLoop decides under the lock whether this call owns the loop.
 * isNextValueAvailable ends the loop, clearing the running flag, when nothing newer was queued.
 * Dispose marks the instance disposed so that no new loop or iteration starts, then waits for the
 * last started setter task and ignores its failure.
 */
using System;
using System.Threading.Tasks;

namespace ElvoTra.Base
{
  public class AsyncSetLastValueWithAsyncPattern<T> : IDisposable
  {
    private readonly object setValueLockObject = new object();
    private readonly Func<T, Task<bool>> setValueFunction;

    private T nextValueToSet;
    private bool nextValueToSetAvailable;
    private bool setValueTaskRunning;
    private Task<bool> task;
    private bool disposed;

    public AsyncSetLastValueWithAsyncPattern(Func<T, Task<bool>> setValueFunction)
    {
      this.setValueFunction = setValueFunction;
    }

    private bool setValueShouldStartLoop(T value)
    {
      lock (setValueLockObject)
      {
        if (disposed)
        {
          return false;
        }
        nextValueToSet = value;
        if (setValueTaskRunning)
        {
          nextValueToSetAvailable = true;
          return false;
        }
        setValueTaskRunning = true;
      }
      return true;
    }

    private bool isNextValueAvailable()
    {
      lock (setValueLockObject)
      {
        if (disposed)
        {
          return false;
        }
        if (!nextValueToSetAvailable)
        {
          setValueTaskRunning = false;
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Because the method is async void, setter exceptions are caught and logged here, not returned
    /// to the caller, and the caller cannot await the loop.
    /// </summary>
    public async void SetValueAsync(T value)
    {
      if (!setValueShouldStartLoop(value))
      {
        return;
      }

      while (true)
      {
        lock (setValueLockObject)
        {
          if (disposed)
          {
            return;
          }
          nextValueToSetAvailable = false;
          // Because the setter is started inside the lock, once Dispose has set disposed no later
          // task can replace the one it waits for.
          task = setValueFunction(nextValueToSet);
        }

        try
        {
          // ConfigureAwait(true) resumes on the captured context, so a loop started on the UI
          // thread stays on it between setter calls.
          if (!await task.ConfigureAwait(true))
          {
            nextValueToSetAvailable = false;
            setValueTaskRunning = false;
            break;
          }
          if (!isNextValueAvailable())
          {
            break;
          }
        }
        catch (Exception ex)
        {
          Logger.LogWithCall(ex.ToString(), LogLevel.Error);
          nextValueToSetAvailable = false;
          setValueTaskRunning = false;
          break;
        }
      }
    }

    /// <summary>
    /// Lets callers check whether a setter loop is still in progress.
    /// </summary>
    public bool IsRunning()
    {
      lock (setValueLockObject)
      {
        return setValueTaskRunning;
      }
    }

    #region IDisposable

    public void Dispose()
    {
      lock (setValueLockObject)
      {
        if (disposed)
        {
          return;
        }
        disposed = true;
      }
      try
      {
        task?.Wait();
      }
      catch
      {
      }
    }

    #endregion
  }
}
