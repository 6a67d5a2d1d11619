/*
 * Runs work while a modal progress window blocks the caller, and returns only once that work has
 * finished. The ShowRunTask methods run synchronous delegates on the thread pool. The Show methods
 * start an async function on the calling thread. Each path creates a CombinedProgressVM, passes it
 * to the work, hands the resulting task to ProgressDisplayer.ShowModal and disposes the progress
 * through using. Results are captured in a closure variable and read after ShowModal returns.
 * Exceptions from the task are rethrown by ShowModal. The window appears after 300 ms by default
 * and at once in the NoDelay variants.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.Base {
    public static class ProgressHelper {
        #region Run Task
        /// <summary>
        /// AktivitätsAnzeiger
        /// </summary>
        public static void ShowRunTask(string aCaption, Action aTaskAction) {
            // The action is wrapped as a function returning a dummy 0, so every overload shares
            // the single generic showRunTask path.
            showRunTask(aCaption, _ => {
                aTaskAction();
                return 0;
            });
        }

        public static T ShowRunTask<T>(string aCaption, Func<T> aTaskAction) {
            return showRunTask(aCaption, _ => {
                return aTaskAction();
            });
        }

        public static void ShowRunTask(string aCaption, Action<ICombinedProgress> aTaskAction) {
            showRunTask(aCaption, aProgress => {
                aTaskAction(aProgress);
                return 0;
            });
        }

        public static T ShowRunTask<T>(string aCaption, Func<ICombinedProgress, T> aTaskAction) {
            return showRunTask(aCaption, aProgress => {
                return aTaskAction(aProgress);
            });
        }

        /// <summary>
        /// AktivitätsAnzeiger - Delay 0 sec
        /// </summary>
        public static void ShowRunTaskNoDelay(string aCaption, Action aTaskAction) {
            showRunTask(aCaption, _ => {
                aTaskAction();
                return 0;
            },0);
        }

        public static T ShowRunTaskNoDelay<T>(string aCaption, Func<T> aTaskAction) {
            return showRunTask(aCaption, _ => {
                return aTaskAction();
            },0);
        }

        public static void ShowRunTaskNoDelay(string aCaption, Action<ICombinedProgress> aTaskAction) {
            showRunTask(aCaption, aProgress => {
                aTaskAction(aProgress);
                return 0;
            },0);
        }

        /// <summary>
        /// aResult is only read after ShowModal returns. That happens after the window closes, and
        /// the window closes only after the task has been awaited, so the assignment in the task
        /// has finished by then. If the task threw, ShowModal rethrows and nothing is returned.
        /// </summary>
        private static T showRunTask<T>(string aCaption, Func<ICombinedProgress, T> aTaskAction, int showAfterMillis = 300) {
            T aResult;
            // If T were a Task, the delegate would hand back an unawaited task, and the window
            // would close as soon as that task object existed, not when its work ends.
            throwIfTypeIsTask<T>();
            aResult = default;
            using (var aProgress = CombinedProgressVM.Create(aCaption)) {
                // The work runs on the thread pool so the UI thread stays free to pump the modal
                // dialog.
                var aTask = Task.Run(() => {
                    aResult = aTaskAction(aProgress);
                });

                ProgressDisplayer.ShowModal(aTask, aProgress, showAfterMillis);
                return aResult;
            }
        }

        /// <summary>
        /// IsAssignableFrom also matches Task&lt;X&gt;, so any generic task result is rejected.
        /// </summary>
        private static void throwIfTypeIsTask<T>() {
            if(typeof(Task).IsAssignableFrom(typeof(T))) {
                throw new Exception("Don't use RunTask...() Method for async methods. Instead use TaskShowProgressModal()");

            }
        }




        #endregion RunTask

        #region Show
        /// <summary>
        /// The async function is called here, before the window exists, so its synchronous part up
        /// to its first incomplete await runs before any progress is shown.
        /// </summary>
        public static void Show(string aCaption, Func<ICombinedProgress, Task> aAsyncFunction) {
            using (var aProgress = CombinedProgressVM.Create(aCaption)) {
                var aTask = aAsyncFunction(aProgress);
                ProgressDisplayer.ShowModal(aTask, aProgress);
            }
        }

        public static void Show(string aCaption, Func<Task> aAsyncFunction) {
            using (var aProgress = CombinedProgressVM.Create(aCaption)) {
                var aTask = aAsyncFunction();
                ProgressDisplayer.ShowModal(aTask, aProgress);
            }
        }

        /// <summary>
        /// Wraps the function so the non-generic Show can await it. The result is stored in the
        /// closure, and T stays default only if that path never assigns it.
        /// </summary>
        public static T Show<T>(string aCaption, Func<Task<T>> aAsyncFunction) {
            T aResult;
            throwIfTypeIsTask<T>();
            aResult = default;
            Show(aCaption, async () => {
                aResult = await aAsyncFunction();
            });
            return aResult;
        }

        public static T Show<T>(string aCaption, Func<ICombinedProgress, Task<T>> aAsyncFunction) {
            T aResult;
            throwIfTypeIsTask<T>();
            aResult = default;
            Show(aCaption, async aProgress => {
                aResult = await aAsyncFunction(aProgress);
            });
            return aResult;
        }

        public static void ShowNoDelay(string aCaption, Func<Task> aFunc) {
            using (var aProgress = CombinedProgressVM.Create(aCaption)) {
                var aTask = aFunc();
                ProgressDisplayer.ShowModal(aTask, aProgress, 0);
            }
        }

        public static T ShowNoDelay<T>(string aCaption, Func<Task<T>> aAsyncFunction) {
            T aResult;
            aResult = default;
            ShowNoDelay(aCaption, async () => {
                aResult = await aAsyncFunction();
            });
            return aResult;
        }

        /// <summary>
        /// The token source is created before the work starts, so the window's cancel command is
        /// wired to the token passed in. Cancellation is swallowed, so the call returns normally
        /// after a cancel.
        /// </summary>
        public static void ShowCatchOCE(string aCaption, Func<ICombinedProgress, CancellationToken, Task> aAsyncFunction) {
            Show(aCaption, async p => {
                var aCTS = p.GetOrCreateCTS();
                try {
                    await aAsyncFunction(p, aCTS.Token);
                }
                catch(OperationCanceledException) {
                    //do nothing
                }
            });
        }

        /// <summary>
        /// No token source is created here. On cancellation the exception is swallowed and
        /// default(T) is returned, for example 0 for int.
        /// </summary>
        public static T ShowCatchOCE<T>(string aCaption, Func<ICombinedProgress, Task<T>> aAsyncFunction) {
            T aResult;
            aResult = default;
            Show(aCaption, async p => {
                try {
                    aResult = await aAsyncFunction(p);
                }
                catch(OperationCanceledException) {
                    //do nothing
                }
            });
            return aResult;
        }

        /// <summary>
        /// Cancellation ends the work silently. Any other exception still reaches the caller
        /// through ShowModal.
        /// </summary>
        public static void ShowCatchOCE(string aCaption, Func<ICombinedProgress, Task> aAsyncFunction) {
            Show(aCaption, async p => {
                try {
                    await aAsyncFunction(p);
                }
                catch(OperationCanceledException) {
                    //do nothing
                }
            });
        }
        #endregion

    }
}
