/*
 * Watches registered parameters for changes by polling them. A background async loop reads each
 * entry every pollTimeMs (250 ms by default), compares the value with the last one seen, and
 * raises that entry's callbacks when it differs. Registrations share one entry per parameter name,
 * and parameterList is guarded by locking on itself both there and in the loop. The loop starts on
 * the first registration, and Dispose cancels it and waits for it to end.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;

namespace ElvoTra.COM.Client
{
    public class COMParameterPoller : ICOMParameterPoller, IDisposable
    {
        private readonly List<COMParameterEntry> parameterList = new List<COMParameterEntry>();
        private readonly int pollTimeMs;
        private Task pollerTask = null;
        private CancellationTokenSource cts = null;

        public COMParameterPoller(int aPollTimeMs = 250)
        {
            pollTimeMs = aPollTimeMs;
        }

        IDisposable ICOMParameterPoller.RegisterOnParameterChanged(ICOMParameter aParameter, Action aParameterChangedCallback)
        {
            lock (parameterList)
            {
                // Names are matched ignoring case. A later registration for the same name reuses
                // the existing entry and only adds its callback, and the entry keeps polling the
                // first parameter object.
                var parameterEntry = parameterList.FirstOrNull(x => x.COMParameter.GetParameterName().EqualsIgnoreCase(aParameter.GetParameterName()));
                if (parameterEntry == null)
                {
                    parameterEntry = new COMParameterEntry { COMParameter = aParameter };
                    // If this first read throws, the exception reaches the caller and nothing is
                    // added or subscribed.
                    parameterEntry.LastValue = parameterEntry.GetValue();//avoid initial triggering, just save the current value.
                    parameterList.Add(parameterEntry);
                }
                parameterEntry.ParameterChanged += aParameterChangedCallback;
                // Disposing the returned object only detaches the callback. The entry stays in the
                // list and keeps being polled.
                var disposableParameter = new COMParameterPollerDispose(() =>
                {
                    parameterEntry.ParameterChanged -= aParameterChangedCallback;
                });

                startPollerIfNotRunning();

                return disposableParameter;
            }
        }

        private void startPollerIfNotRunning()
        {
            // Calling pollerFunction runs it synchronously up to its first await, so it returns
            // almost at once. The task stays set until Dispose clears it, which lets a later
            // registration start a fresh loop.
            if (pollerTask == null)
            {
                cts = new CancellationTokenSource();
                pollerTask = pollerFunction();
            }
        }

        // startPollerIfNotRunning must be called while a lock is taken
        private async Task pollerFunction()
        {
            while (true)
            {

                // Cancelling the token makes the delay throw a TaskCanceledException, which ends
                // the loop. ConfigureAwait(false) lets the loop continue on a thread-pool thread.
                await Task.Delay(pollTimeMs, cts.Token).ConfigureAwait(false);

                // Catches a cancellation that arrives after the delay has already completed.
                cts.Token.ThrowIfCancellationRequested();

                lock (parameterList)
                {
                    var removeAfter = new List<COMParameterEntry>();
                    foreach (var p in parameterList)
                    {
                        try
                        {
                            var val = p.GetValue();
                            // Values are compared as boxed objects, so Equals compares by value.
                            // For example, a boxed 3 equals a fresh boxed 3, and no change is
                            // raised.
                            if (!p.LastValue.Equals(val))
                            {
                                try
                                {
                                    p.InvokeChanged();
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log("COMParameterPoller: change callback failed: " + ex, LogLevel.Error);
                                }
                                p.LastValue = val;
                            }
                        }
                        catch //if getValue throws, remove from list.
                        {
                            removeAfter.Add(p);
                        }
                    }

                    // Entries are removed only after the iteration, because changing a List during
                    // foreach throws. A removed entry loses its callbacks, and registering the
                    // same name again creates a fresh entry.
                    foreach (var p in removeAfter)
                    {
                        parameterList.Remove(p);
                    }
                }
            }
        }

        public void Dispose()
        {
            cts?.Cancel();

            try
            {
                // Blocks until the loop ends. Cancellation surfaces here as an
                // OperationCanceledException, and resetting both fields afterwards allows a later
                // restart.
                pollerTask?.GetAwaiter().GetResult();
            }
            catch (OperationCanceledException)
            {
                // expected
            }

            cts = null;
            pollerTask = null;
        }
    }

    /// <summary>
    /// Runs the stored action on every Dispose call, not just the first.
    /// </summary>
    internal class COMParameterPollerDispose : IDisposable
    {
        private readonly Action disposeAction;
        public COMParameterPollerDispose(Action aDisposeAction)
        {
            disposeAction = aDisposeAction;
        }

        public void Dispose()
        {
            disposeAction.Invoke();
        }
    }

    internal class COMParameterEntry
    {
        public ICOMParameter COMParameter;
        public object LastValue;
        public event Action ParameterChanged;
        public void InvokeChanged()
        {
            ParameterChanged?.Invoke();
        }

        /// <summary>
        /// Tries the interfaces in a fixed order and returns the first match as a boxed value. An
        /// unknown type throws, so it fails a registration or gets removed by the loop.
        /// </summary>
        public object GetValue()
        {
            if (COMParameter is ICOMBoolParameter bp)
            {
                return bp.GetValue();
            }
            if (COMParameter is ICOMFloatParameter fp)
            {
                return fp.GetValue();
            }
            if (COMParameter is ICOMIntParameter ip)
            {
                return ip.GetValue();
            }
            if (COMParameter is ICOMEnumParameter ep)
            {
                return ep.GetValue();
            }
            if (COMParameter is ICOMStringParameter sp)
            {
                return sp.GetValue();
            }
            throw new Exception("COMParameterPoller: Invalid COM Parameter type: " + COMParameter.GetType().Name);
        }
    }
}
