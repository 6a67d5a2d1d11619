/*
 * Runs actions as a task, optionally with a cancellation token or a retrigger check, and reports
 * or waits for completion.
 */
using System;

namespace ElvoTra.Base
{
    public interface IWITecTask
    {
		void Run(Action aAction);
		void Run(Action<System.Threading.CancellationToken> aAction);
		void Run(Action aAction, Func<bool> aReTriggerAction);
        bool IsRunning();
        void Wait();
    }
}
