/*
 * Checks that the repeat helper runs its stop action after the continuous action throws. The
 * watchdog never fires and the logger discards everything.
 */
using System;
using System.Threading;
using ElvoTra.Base;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class RepeatActionContinuousHelperTests
    {
        private class NoWatchdog : IMainThreadWatchdog
        {
            public event Action WatchdogEvent { add { } remove { } }
        }

        private class SilentLogger : IExtendedLogger
        {
            public void SetIdentifierName(string aIdentifier) { }
            public void Log(string message, LogLevel level = LogLevel.Info, string callerMemberName = "") { }
        }

        [Fact]
        public void AContinuousActionThatThrows_IsFollowedByStopAction()
        {
            using (var stopped = new ManualResetEventSlim())
            {
                var helper = new RepeatActionContinuousHelper(
                    () => true, () => throw new InvalidOperationException(), () => stopped.Set(), () => { }, 10, "Test", new NoWatchdog(), new SilentLogger());

                helper.Start();

                // The wait is bounded at five seconds, so a helper that never stops fails the test
                // instead of hanging it.
                Assert.True(stopped.Wait(5000));
                helper.Dispose();
            }
        }
    }
}
