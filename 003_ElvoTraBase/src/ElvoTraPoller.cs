/*
 * Runs a poll callback repeatedly on a dedicated named thread, aiming for one start per interval,
 * so the callback's run time is subtracted from the wait. Caller-side methods and the loop share
 * the enabled flag and the interval under one lock. Disabling parks the loop until it is cancelled
 * or enabled again, and Dispose cancels, joins the thread and frees the event. The callback
 * returning false ends the loop. An exception thrown inside the loop is stored and reported to
 * current and later subscribers of the exception event.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace ElvoTra.Base
{
    public class ElvoTraPoller : IWITecPoller, IDisposable
    {
        private readonly string                                  name                  = null;
        private          TimeSpan                                interval              = default;
        private          CancellationTokenSource                 cts                   = new CancellationTokenSource();
        private          Thread                                  pollerThread          = null;
        private readonly Func<CancellationToken, bool>           pollAction            = null;
        private          Exception                               unexpectedException   = null;
        private readonly object                                  threadLockObject      = new object();
        private          bool                                    isEnabled             = true;
        /// <summary>
        /// Signalled by enable to wake a disabled loop; disable resets it so that a stale signal
        /// does not skip the wait.
        /// </summary>
        private readonly AutoResetEvent                          activatedEvent        = new AutoResetEvent(false);
        private          bool                                    isRunning             = false;
        private readonly object                                  unexpectedExceptionLockObject = new object();
        private readonly object                                  isRunningLockObject   = new object();


        /// <summary>
        /// With autoStart false, the thread does not run until Start is called through the
        /// interface.
        /// </summary>
        public ElvoTraPoller(string aName, TimeSpan aPollInterval, Func<CancellationToken, bool> aPollAction, bool autoStart)
        {
            interval        = aPollInterval;
            pollAction      = aPollAction;
            name            = aName;

            if (autoStart)
            {
                start();
            }           
        }
        // ==========================================================================

        private void threadFunction()
        {
            var timer = new Stopwatch();
            try
            {
                do
                {
                    bool enabled;
                    TimeSpan localInterval;
                    lock (threadLockObject)
                    {
                        enabled = isEnabled;
                    }

                    if (cts == null)
                    {
                        throw new Exception("cts == null");
                    }

                    if (!enabled)
                    {
                        // Waits with no timeout for either cancellation or an enable signal.
                        // Cancellation is checked first on waking, so a shutdown while disabled
                        // ends the thread without another poll.
                        WaitHandle.WaitAny(new WaitHandle[] { cts.Token.WaitHandle, activatedEvent });
                        if (cts.IsCancellationRequested)
                        {
                            return;
                        }
                    }

                    lock (threadLockObject)
                    {
                        localInterval = interval;
                    }

                    timer.Restart();
                    // The callback gets the token so it can cut long work short on shutdown;
                    // returning false ends the thread at once.
                    if (!pollAction(cts.Token))
                    {
                        return;
                    }
                    timer.Stop();

                    // Example: a 500 ms interval and a 120 ms callback leave a 380 ms wait, while
                    // a callback longer than the interval starts the next poll immediately.
                    // Waiting on the token's handle lets cancellation end the wait early.
                    TimeSpan intervalRemaining = localInterval - timer.Elapsed;
                    if (intervalRemaining.TotalMilliseconds > 0)
                    {
                        cts.Token.WaitHandle.WaitOne(intervalRemaining);
                    } 
                }
                while (!cts.IsCancellationRequested);

            }
            catch (Exception e)
            {
                // The exception is stored and raised under the same lock the add accessor uses, so
                // a handler subscribing at the same moment receives it exactly once.
                lock (unexpectedExceptionLockObject)
                {
                    unexpectedException = e;                    
                    unexpectedExceptionEvent?.Invoke(e);
                }                
            }
        }


        private event Action<Exception> unexpectedExceptionEvent = null;
        /// <summary>
        /// A handler added after a failure is called at once with the stored exception, so late
        /// subscribers still learn of it.
        /// </summary>
        event Action<Exception> IWITecPoller.UnexpectedExceptionEvent
        {
            add
            {
                lock (unexpectedExceptionLockObject)
                {
                    unexpectedExceptionEvent += value;
                    if (unexpectedException != null)
                    {
                        value(unexpectedException);
                    }
                }
            }
            remove
            {
                unexpectedExceptionEvent -= value;
            }
        }


        void IWITecPoller.SetInterval(TimeSpan aInterval)
        {
            lock (threadLockObject)
            {
                interval = aInterval;
            }
        }


        TimeSpan IWITecPoller.GetInterval()
        {
            lock (threadLockObject)
            {
                return interval;
            }
        }


        void IWITecPoller.Enable()
        {
            enable();
        }

        void IWITecPoller.Disable()
        {
            disable();
        }

        void IWITecPoller.Start()
        {
            start();
        }

        bool IWITecPoller.IsEnabled
        {
            get
            {
                lock (threadLockObject)
                {
                    return isEnabled;
                }
            }
            set
            {
                if (value)
                {
                    enable();
                }
                else
                {
                    disable();
                }
            }
        }


        void start()
        {
            lock (isRunningLockObject)
            {
                if (isRunning)
                {
                    return;
                }

                isRunning = true;
                // A new token source is created on each start because stop disposes the previous
                // one and sets it to null.
                cts = new CancellationTokenSource();
                pollerThread = new Thread(threadFunction);
                pollerThread.Name = name;
                pollerThread.Start();
            }
        }

        void stop()
        {
            lock (isRunningLockObject)
            {
                if (!isRunning)
                {
                    return;
                }

                // Cancel wakes the loop from its interval or disabled wait. Join then blocks the
                // caller until the current callback returns, so stop cannot be called from the
                // poller thread itself.
                cts?.Cancel();
                if (pollerThread == null)
                {
                    throw new Exception("pollerThread == null");
                }

                pollerThread.Join();
                pollerThread = null;
                cts?.Dispose();
                cts = null;
                isRunning = false;
            }
        }
 
        private void enable()
        {
            lock (threadLockObject)
            {
                if (isEnabled)
                    return;

                isEnabled = true;
                activatedEvent.Set();
            }
        }

        private void disable()
        {
            lock (threadLockObject)
            {
                if (!isEnabled)
                    return;

                isEnabled = false;
                activatedEvent.Reset();
            }
        }

        public void Dispose()
        {
            stop();
            activatedEvent.Dispose();
        }
        // ==========================================================================

    }
}
