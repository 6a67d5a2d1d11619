/*
 * Runs actions on the WPF dispatcher thread behind the IMainThread interface, with a test double
 * that holds a posted action until ExecuteInvokeAction runs it. DelegateToMainThreadHelper batches
 * actions by key: a later post for a key replaces the earlier one, and at most one dispatcher
 * operation is pending at a time. Several updates posted before the main thread gets to them
 * therefore run once, with the latest action for each key.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Contexts;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace ElvoTra.Base.Threading
{
    public class MainThreadDispatcher : IMainThread
    {
        /// <summary>
        /// Captured when the instance is created, so construction needs Application.Current to
        /// exist.
        /// </summary>
        private readonly Dispatcher dispatcher = Application.Current.Dispatcher;

        Task IMainThread.BeginInvoke(Action aAction)
        {
            return dispatcher.BeginInvoke(DispatcherPriority.Normal, aAction).Task;
        }

        void IMainThread.Invoke(Action aAction)
        {
            dispatcher.Invoke(aAction);
        }
        void IMainThread.Invoke(Action aAction, CancellationToken aToken)
        {
            // A cancellation that surfaces as TaskCanceledException ends the call silently, and
            // the action may not have run.
            try
            {
                dispatcher.Invoke(aAction, DispatcherPriority.Normal, aToken);
            }
            catch (TaskCanceledException)
            {
            }
        }

        public static void BeginInvoke(Action aAction)
        {
            // Without a WPF application, as in unit tests, the action runs synchronously on the
            // calling thread.
            Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                aAction();
            }
            else
            {
                dispatcher.BeginInvoke(aAction);
            }
        }
    }

    public class DummyMainThreadDispatcher : IMainThread
    {
        private Action toInvoke;
        private readonly object lockObject = new object();

        Task IMainThread.BeginInvoke(Action aAction)
        {
            // Only the last action is kept, so a second BeginInvoke before ExecuteInvokeAction
            // replaces the first. The returned task is already complete even though nothing has
            // run.
            toInvoke = aAction;
            return Task.CompletedTask;
        }

        void IMainThread.Invoke(Action aAction)
        {
            lock(lockObject)
            {
                aAction.Invoke();
            }
        }
        void IMainThread.Invoke(Action aAction, CancellationToken aToken)
        {
            lock (lockObject)
            {
                aAction.Invoke();
            }
        }

        public bool ExecuteInvokeAction()
        {
            lock (lockObject)
            {
                // The slot is cleared before the action runs, so an action that posts again stores
                // a new one for the next call. A caller can loop until this returns false.
                Action toExecute = toInvoke;
                toInvoke = null;
                if (toExecute != null)
                {
                    toExecute();
                    return true;
                }
                return false;
            }
        }
    }

    public class DelegateToMainThreadHelper : IDisposable
    {
        private readonly IMainThread dispatcher;
        private bool mainThreadRunning;
        private Task dispatcherOperation = null;

        private readonly object actionDictLockObject = new object();
        private Dictionary<object, Action> actionDict = new Dictionary<object, Action>();

        public DelegateToMainThreadHelper(IMainThread aDispatcher)
        {
            this.dispatcher = aDispatcher;
        }

        public void CallInMainThreadAsync(object key, Action aAction)
        {
            lock (actionDictLockObject)
            {
                if (actionDict.ContainsKey(key))
                    actionDict[key] = aAction;
                else
                    actionDict.Add(key, aAction);

                // Example: posting ("a", A1), ("a", A2) and ("b", B) before the dispatcher runs
                // issues one BeginInvoke and then runs A2 and B.
                if (!mainThreadRunning)
                {
                    mainThreadRunning = true;
                    dispatcherOperation = dispatcher.BeginInvoke(callInDispatcher);
                }
            }
        }

        private void callInDispatcher()
        {
            Dictionary<object, Action> localActionDict = null;
            lock (actionDictLockObject)
            {
                // The dictionary is swapped under the lock and the actions run outside it, so
                // other threads, and the actions themselves, can post new work without waiting for
                // the batch.
                localActionDict = this.actionDict;
                actionDict = new Dictionary<object, Action>();
            }

            try
            {
                foreach (var actionPair in localActionDict)
                {
                    actionPair.Value();
                }
            }
            finally
            {
                // Runs even if an action throws, so the flag is either reset or a new pass is
                // queued and later posts are not stuck; the rest of the failed batch is skipped.
                // Posts that arrive during a batch are picked up by the re-queued pass.
                lock (actionDictLockObject)
                {
                    if (actionDict.Count > 0)
                        dispatcherOperation = dispatcher.BeginInvoke(callInDispatcher);
                    else
                        mainThreadRunning = false;
                }
            }
        }

        public void Dispose()
        {
            try
            {
                // Waits only for the most recently started pass and ignores any exception it ends
                // with.
                dispatcherOperation?.Wait();
            }
            catch
            {
            }
        }
    }
}
