/*
 * Coalesces rapid value updates: a caller-supplied setter runs on a background task for one value
 * at a time, and after each run only the newest value stored meanwhile is applied. SetValueAsync
 * stores the value under a lock and either starts the worker loop or marks that a newer value is
 * waiting. The loop keeps applying the latest value until no new one arrived or the setter returns
 * false. Dispose blocks until the current loop ends.
 */
using System;
using System.Threading.Tasks;

namespace ElvoTra.Base
{
  public class AsyncSetLastValue<T> : IDisposable
  {
    private readonly object setValueLockObject = new object();
    private readonly Func<T, bool> setValueFunction;

    private T nextValueToSet;
    private bool nextValueToSetAvailable;

    private Task setValueTask;
    private bool setValueTaskRunning;

    public AsyncSetLastValue(Func<T, bool> setValueFunction)
    {
      this.setValueFunction = setValueFunction;
    }

    public void SetValueAsync(T value)
    {
      lock (setValueLockObject)
      {
        // The value is stored even while a loop runs, so intermediate values are overwritten;
        // values 1, 2 and 3 sent during one slow run lead to only 3 being applied next.
        nextValueToSet = value;
        if (setValueTaskRunning)
        {
          nextValueToSetAvailable = true;
          return;
        }
        setValueTaskRunning = true;

        setValueTask = Task.Run(() =>
        {
          while (true)
          {
            T currentValue;
            lock (setValueLockObject)
            {
              currentValue = nextValueToSet;
              nextValueToSetAvailable = false;
            }

            try
            {
              var success = setValueFunction(currentValue);
              lock (setValueLockObject)
              {
                // A false result from the setter also ends the loop, and the pending newer value
                // is dropped.
                if (!nextValueToSetAvailable || !success)
                {
                  nextValueToSetAvailable = false;
                  setValueTaskRunning = false;
                  break;
                }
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
        });
      }
    }

    #region IDisposable

    public void Dispose()
    {
      setValueTask?.Wait();
      setValueTask = null;
    }

    #endregion
  }
}
