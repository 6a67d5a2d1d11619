using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ElvoTra.PInvoke.PerformanceCounting;
using ElvoTra.PInvoke.Threading;

namespace ElvoTra.Base
{

	/// <summary>
	///  the proxy which is used to call the WCF server services
	/// </summary>
	/// <typeparam name="T">Interface of the WCF service</typeparam>
	[ExcludeFromCodeCoverage]
	public abstract class SelfhealingClientProxy<T> : ChannelFactory<T> where T : class

	{
		private readonly WCFConnectionInfo connectionInfo;
		/// <summary>
		/// Every synchronous and asynchronous call goes through this retry strategy.
		/// </summary>
		private readonly ProxyCallingStrategy_SelfhealingChannel_RetryWCFCallOnce<T> CallStrategy;

		private bool connectionFailed;
		private readonly bool stopIfFailed = true;

		public SelfhealingClientProxy(WCFConnectionInfo connectionInfo, bool aStopIfFailed = true)
			: base(connectionInfo.Binding, connectionInfo.RemoteAddress)
		{
			if (connectionInfo == null)
				throw new ArgumentNullException("connectionInfo");

			stopIfFailed = aStopIfFailed;
			// Endpoint.Address is already set from connectionInfo.RemoteAddress by the base
			// constructor.
			CallStrategy = new ProxyCallingStrategy_SelfhealingChannel_RetryWCFCallOnce<T>(this, Endpoint.Address);

			this.connectionInfo = connectionInfo;
		}

		public SelfhealingClientProxy(Binding aBinding, EndpointAddress aEndpointAddress, bool aStopIfFailed = true)
			: this(new WCFConnectionInfo(aBinding, aEndpointAddress), aStopIfFailed)
		{
		}

		/// <summary>
		/// Try to call a function of the WCF service. Restart Dispatcher (not application) and call function a second time if the first call fails and install default dispatcher exception handling.
		/// </summary>
		protected bool callProxyFunction(Action<T> aAction, [CallerMemberName] string callingName = null)
		{
			// Once a call has failed with stopIfFailed set, every later call returns false without
			// contacting the service, and the proxy has to be replaced. With stopIfFailed false,
			// the flag is reset and each call tries again.
			if (connectionFailed && stopIfFailed)
			{
				return false;
			}

			connectionFailed = false;

			bool success = CallStrategy.CallProxyFunction(aAction);

			if (!success)
			{
				Logger.Instance.Log(string.Format("SelfhealingClientProxy.callProxyFunction: {0}, caller: {1}, CallSuccess = false, LastException = {2}", aAction.Method.Name, callingName, CallStrategy.LastException), LogLevel.Info);
				// The failure is reported to connectionInfo, and the flag makes later calls stop
				// early.
				connectionInfo.WCFFailure(this, GetType().Name + ":" + callingName + "(), LastException: " + CallStrategy.LastException);

				connectionFailed = true;
			}

			return success;
		}

		/// <summary>
		/// Try to call a function of the WCF service. Restart Dispatcher (not application) and call function a second time if the first call fails and install default dispatcher exception handling.
		/// Does not install EDC exception handler.
		/// </summary>
		protected async Task<TResult> callProxyFunctionAsync<TResult>(Func<T, Task<TResult>> aAsyncAction, [CallerMemberName] string callingName = null)
		{
			// The async variants throw ChannelToWCFServiceNotOpenException instead of returning
			// false.
			if (connectionFailed && stopIfFailed)
			{
				throw new ChannelToWCFServiceNotOpenException("Proxy failed previously and may not be reused (stopIfFailed = true)");
			}

			connectionFailed = false;

			// Start tick and thread id are taken before the await, because ConfigureAwait(false)
			// may resume on another thread. They are used only in the failure log.
			long StartTic = SystemPerformanceCounter.QueryPerformanceCounter();
			uint ThreadId = SystemThreadInformation.GetCurrentThreadId();

			try
			{
				var Result = await CallStrategy.CallAsyncProxyFunction(aAsyncAction).ConfigureAwait(false);
				return Result;
			}
			catch (Exception ex)
			{
				Logger.Instance.Log(string.Format("SelfhealingClientProxy.callProxyFunctionAsync<>: started at {0} in Thread {1} {2}, caller: {3}, caught {4}", StartTic, ThreadId, aAsyncAction.Method.Name, callingName, ex), LogLevel.Debug);

				connectionInfo.WCFFailure(this, GetType().Name + ":" + callingName + "(), LastException: " + ex);
				connectionFailed = true;
				// Rethrowing keeps the original stack, so the caller sees the strategy's
				// exception.
				throw;
			}
		}

		/// <summary>
		/// Try to call a function of the WCF service. Restart Dispatcher (not application) and call function a second time if the first call fails and install default dispatcher exception handling.
		/// </summary>
		protected async Task callProxyFunctionAsync(Func<T, Task> aAsyncAction, [CallerMemberName] string callingName = null)
		{
			if (connectionFailed && stopIfFailed)
			{
				throw new ChannelToWCFServiceNotOpenException("Proxy failed previously and may not be reused (stopIfFailed = true)");
			}

			connectionFailed = false;

			long StartTic = SystemPerformanceCounter.QueryPerformanceCounter();
			uint ThreadId = SystemThreadInformation.GetCurrentThreadId();

			try
			{
				await CallStrategy.CallAsyncProxyFunction(aAsyncAction).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Logger.Instance.Log(string.Format("SelfhealingClientProxy.callProxyFunctionAsync: started at {0} in Thread {1} {2}, caller: {3}, caught {4}", StartTic, ThreadId, aAsyncAction.Method.Name, callingName, ex), LogLevel.Debug);
				
				connectionInfo.WCFFailure(this, GetType().Name + ":" + callingName + "(), LastException: " + ex);
				connectionFailed = true;
				throw;
			}
		}
	}

	/// <summary>
	/// WCFException executed with a second call
	/// </summary>
	public class WCFCallFailedTwiceException : Exception
	{
		public WCFCallFailedTwiceException()
		{
		}

		public WCFCallFailedTwiceException(string message)
			: base(message)
		{
		}
	}
}
