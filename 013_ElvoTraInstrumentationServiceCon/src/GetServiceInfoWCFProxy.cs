/*
 * Reads hardware service info from one remote endpoint over WCF, for finders that first set an
 * address and then query it. SetHostAddress stores the endpoint. Each GetHardwareServiceInfos call
 * then builds a fresh binding, channel factory and channel, makes one call, and tears them down
 * again.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;

namespace ElvoTra.InstrumentationService.Contracts
{
	[ExcludeFromCodeCoverage]
	public class GetServiceInfoWCFProxy : IAdjustableHostAddressHardwareServiceInfoProvider
	{
		EndpointAddress EPAdr;

		/// <summary>
		/// Zero or negative means a 10 second send timeout per call.
		/// </summary>
		private readonly TimeSpan maxWCFCallDuration;

		public GetServiceInfoWCFProxy(int MaxWCFCallDurationSeconds = 0)
		{
			maxWCFCallDuration = TimeSpan.FromSeconds(MaxWCFCallDurationSeconds);
		}

        public void SetHostAddress(string aAddress)
        {
            EPAdr = new EndpointAddress(aAddress);
        }

        public HardwareServiceInfo GetHardwareServiceInfos()
        {
            if (EPAdr == null)
            {
                // Only a missing address throws. Every call failure below is logged and swallowed.
                throw new ArgumentNullException("SetHostAddress() must be called prior to GetHardwareServiceInfos()");
            }

            var CallBinding = ElvoTra.Base.WCF.WCFBindingsHelper.GetSimpleClientBinding();

            CallBinding.SendTimeout = maxWCFCallDuration.Ticks > 0 ? maxWCFCallDuration : TimeSpan.FromSeconds(10);
            var factory = new ChannelFactory<IHardwareServiceInfoProvider>(CallBinding, EPAdr);
			IHardwareServiceInfoProvider client = null;
			try
			{
				client = factory.CreateChannel() as IHardwareServiceInfoProvider;

				// The finally block still closes or aborts the channel and factory before this
				// value is returned.
				return client.GetHardwareServiceInfos();
			}
			catch (TimeoutException)
			{
				Base.Logger.Instance.Log(string.Format("GetServiceInfoWCFProxy.GetHardwareServiceInfos: Could not get Infos from {0}. Timeout ({1} s) elapsed.", EPAdr, maxWCFCallDuration), Base.LogLevel.Info);
			}
			catch (Exception e)
			{
				Base.Logger.Instance.Log(string.Format("GetServiceInfoWCFProxy.GetHardwareServiceInfos: Could not get Infos from {0}. Caught {1}", EPAdr, e), Base.LogLevel.Info);
			}
			finally
			{
				try
				{
					var ch = client as ICommunicationObject;
					if (ch != null)
					{
						// Closing a channel that is not Opened, for example a faulted one, would
						// throw, so any other state is aborted instead.
						if (ch.State == CommunicationState.Opened)
						{
							ch.Close();
						}
						else
						{
							ch.Abort();
						}
					}
					if (factory.State == CommunicationState.Opened)
					{
						factory.Close();
					}
					else
					{
						factory.Abort();
					}
				}
				catch
				{
					// If closing fails, the factory is aborted so that the cleanup failure does
					// not escape the method.
					factory.Abort();
				}
			}
			// Reached only after a logged failure. Callers get an empty info object instead of an
			// exception.
			return new HardwareServiceInfo();
		}
	}
}
