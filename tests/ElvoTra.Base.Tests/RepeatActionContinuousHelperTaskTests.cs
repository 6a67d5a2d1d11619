/*
 * Checks that the task-based repeat helper recovers from failures. An init that throws must not
 * stop a later Start from running init again, and a continuous action that throws must be followed
 * by the stop action. A watchdog stub that never fires keeps the helper independent of a main
 * thread.
 */
using System;
using System.Diagnostics;
using System.Threading;
using ElvoTra.Base;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class RepeatActionContinuousHelperTaskTests
    {
        private class NoWatchdog : IMainThreadWatchdog
        {
            /// <summary>
            /// The empty accessors store no handler, so the event can never be raised.
            /// </summary>
            public event Action WatchdogEvent { add { } remove { } }
        }

        [Fact]
        public void AfterInitThrows_ANewStartRunsInitAgain()
        {
            int initCalls = 0;
            var helper = new RepeatActionContinuousHelperTask(
                () => { if (Interlocked.Increment(ref initCalls) == 1) throw new InvalidOperationException(); return false; },
                () => false, () => { }, () => { }, 10, new NoWatchdog());

            // A Start while the failed run is still ending only marks a restart, so Start is
            // repeated until the second init or the time limit.
            var watch = Stopwatch.StartNew();
            while (Volatile.Read(ref initCalls) < 2 && watch.ElapsedMilliseconds < 5000)
            {
                helper.Start();
                Thread.Sleep(10);
            }

            // The counter is read with Volatile.Read because the helper's thread wrote it.
            Assert.True(Volatile.Read(ref initCalls) >= 2);
            helper.Dispose();
        }

        [Fact]
        public void AContinuousActionThatThrows_IsFollowedByStopAction()
        {
            using (var stopped = new ManualResetEventSlim())
            {
                var helper = new RepeatActionContinuousHelperTask(
                    () => true, () => throw new InvalidOperationException(), () => stopped.Set(), () => { }, 10, new NoWatchdog());

                helper.Start();

                Assert.True(stopped.Wait(5000));
                helper.Dispose();
            }
        }
    }
}
