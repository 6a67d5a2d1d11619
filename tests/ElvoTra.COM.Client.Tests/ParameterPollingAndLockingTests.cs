/*
 * AdminActionsRecorder stands in for the administrative channel. It records lock and unlock calls,
 * hands out tokens 1, 2, 3 in order, and throws UnauthorizedAccessException while RefuseLocks is
 * set. The poller tests show that a change is reported only when the polled value changes and that
 * polling goes on after a handler throws. The locker test shows locking by name and by parameter,
 * refusing duplicate and empty locks, releasing once per token, and turning a refusal into
 * ParameterLockedByOtherApplicationException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvoTra.COM.Client;
using Xunit;

namespace ElvoTra.COM.Client.Tests
{
  /// <summary>
  /// Records what the locker asks of the control software's administrative channel.
  /// </summary>
  public class AdminActionsRecorder : IWITecControlAdministrativeActions
  {
    public readonly List<string> Calls = new List<string>();
    public bool RefuseLocks;
    private int nextToken = 1;

    public int LockSubsystems(IEnumerable<string> subSystems)
    {
      // The throw comes before anything is recorded, so refused locks never show up in Calls and
      // use no token.
      if (RefuseLocks)
        throw new UnauthorizedAccessException("locked by another client");
      Calls.Add("lock " + string.Join(",", subSystems));
      return nextToken++;
    }

    public void UnlockSubsystems(int token) => Calls.Add("unlock " + token);
    public bool DisableSequencer() => true;
    public bool EnableSequencer() => true;
    public void PingOfLife() { }
  }

  public class ParameterPollingAndLockingTests
  {
    [Fact]
    public async Task PollerRaisesChangeOnlyWhenThePolledValueChanges()
    {
      var parameter = new IntParameterDummy("UserParameters|AutoSaveProject|FileNumber");
      var changed = new TaskCompletionSource<int>();
      int calls = 0;
      using (var poller = new COMParameterPoller(10))
      {
        ((ICOMParameterPoller)poller).RegisterOnParameterChanged(parameter, () => { calls++; changed.TrySetResult(parameter.GetValue()); });
        // While the value stays the same, the handler must not be called, even though the poller
        // is running.
        await Task.Delay(50);
        Assert.Equal(0, calls);

        parameter.SetValue(4);
        // WhenAny with a 5-second delay returns the delay task if no change arrives, so the test
        // fails instead of hanging.
        Assert.Same(changed.Task, await Task.WhenAny(changed.Task, Task.Delay(5000)));
        Assert.Equal(4, changed.Task.Result);
        await Task.Delay(50);
        // A later wait still shows one call: the same new value is not reported again.
        Assert.Equal(1, calls);
      }
    }

    [Fact]
    public async Task PollerKeepsPollingAfterAChangeHandlerThrew()
    {
      var parameter = new IntParameterDummy("UserParameters|AutoSaveProject|FileNumber");
      // RunContinuationsAsynchronously keeps the awaiting test code from running on the poller's
      // thread inside the handler.
      var secondChange = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
      int calls = 0;
      using (var poller = new COMParameterPoller(10))
      {
        ((ICOMParameterPoller)poller).RegisterOnParameterChanged(parameter, () =>
        {
          // The first change throws from the handler; the second change, to 5, must still be
          // reported.
          if (++calls == 1)
            throw new InvalidOperationException("handler failed");
          secondChange.TrySetResult(parameter.GetValue());
        });

        parameter.SetValue(4);
        await Task.Delay(100);
        parameter.SetValue(5);
        Assert.Same(secondChange.Task, await Task.WhenAny(secondChange.Task, Task.Delay(5000)));
        Assert.Equal(5, secondChange.Task.Result);
      }
    }

    [Fact]
    public void LockerLocksReleasesAndRefuses()
    {
      var admin = new AdminActionsRecorder();
      IWITecControlParameterLocker locker = new ElvoTraControlParameterLocker(admin);

      // Both names go into one lock call, which gets token 1.
      var token = locker.LockParametersByName(new[] { "A", "B" });
      // B is already held through the first token, so a second lock on it is refused before the
      // channel is asked.
      Assert.Throws<ParameterAlreadyLockedException>(() => locker.LockParameterByName("B"));
      // An empty set of parameters is refused and does not reach the channel.
      Assert.Throws<ParameterLockerException>(() => locker.LockParameters(new ICOMParameter[0]));
      token.Dispose();
      // The second Dispose adds no call, so Calls holds just one "unlock 1".
      token.Dispose();
      locker.LockParameter(new BoolParameterDummy("B")).Dispose();
      Assert.Equal(new[] { "lock A,B", "unlock 1", "lock B", "unlock 2" }, admin.Calls);

      admin.RefuseLocks = true;
      // The channel's UnauthorizedAccessException becomes
      // ParameterLockedByOtherApplicationException.
      Assert.Throws<ParameterLockedByOtherApplicationException>(() => locker.LockParameterByName("C"));
      admin.RefuseLocks = false;
      // C can be locked once refusal is off, so the refused attempt left nothing held.
      locker.LockParameterByName("C");
    }
  }
}
