/*
 * Dispatches actions to the main thread through Invoke, optionally with a cancellation token, or
 * through BeginInvoke, which returns a Task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ElvoTra.Base.Threading
{
	public interface IMainThread
	{
		void Invoke(Action aAction);
		void Invoke(Action aAction, System.Threading.CancellationToken aToken);
		Task BeginInvoke(Action aAction);
	}
}
