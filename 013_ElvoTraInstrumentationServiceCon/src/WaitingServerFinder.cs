/*
 * Wraps another server finder and repeats its call every 100 ms until it returns a non-empty list
 * or a time limit has passed. Elapsed time comes from the injected date-time provider, while the
 * pause is a real Thread.Sleep. CallStartTime is reset at the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ElvoTra.Base;

namespace ElvoTra.InstrumentationService.Contracts
{
	public class WaitingServerFinder : IWITecInstrumentationServerFinder
	{
		private readonly IWITecInstrumentationServerFinder InnerServerFinder;
		private readonly IDateTimeProvider DTProvider;
		private readonly TimeSpan TimeUntilFindReturnEmptyList;

		private DateTime CallStartTime;

		public WaitingServerFinder(IWITecInstrumentationServerFinder aFinder, TimeSpan aTimeUntilFindReturnsEmptyList, IDateTimeProvider aDTProvider = null)
		{
			InnerServerFinder = aFinder ?? throw new ArgumentNullException("aFinder");

			DTProvider = aDTProvider ?? new SystemDateTimeProvider();

			TimeUntilFindReturnEmptyList = aTimeUntilFindReturnsEmptyList;
		}

		public List<HardwareServiceInfo> FindServer()
		{
			CallStartTime = DTProvider.GetDateTime();

			List<HardwareServiceInfo> aList = new List<HardwareServiceInfo>();
			bool isF = true;
			do
			{
				if (!isF)
				{
					Thread.Sleep(100);
				}
				isF = false;

				aList = InnerServerFinder.FindServer();
				if (aList.Count > 0) break;


				// A limit of 100 ms or less, such as TimeSpan.Zero, means exactly one attempt.
				if (TimeUntilFindReturnEmptyList.TotalMilliseconds <= 100)
					break;

				// The limit is checked after each attempt, so a call can overrun it by up to one
				// inner call plus the sleep. With a 1 s limit and instant empty answers, attempts
				// run at 0, 100, … 1100 ms, 12 in all, because 1000 is not greater than the limit.
				var aTimeFromStart = DTProvider.GetDateTime() - CallStartTime;
				if (aList.Count<=0 && aTimeFromStart > TimeUntilFindReturnEmptyList) break;

			} while (true);

			return aList;
		}

		public List<HardwareServiceInfo> FindService(string ServiceName, string ServiceType)
		{
			CallStartTime = DTProvider.GetDateTime();

			List<HardwareServiceInfo> aList = new List<HardwareServiceInfo>();
			bool isF = true;

			do {
				if (!isF)
					{
						Thread.Sleep(100);
					}
					isF = false;

					// Same loop as FindServer. Whether each retry queries the network again
					// depends on the inner finder's own caching.
					aList = InnerServerFinder.FindService(ServiceName, ServiceType);
					if (aList.Count > 0)
						break;

					if (TimeUntilFindReturnEmptyList.TotalMilliseconds <= 100)
						break;

					var aTimeFromStart = DTProvider.GetDateTime() - CallStartTime;
					if (aList.Count <= 0 && aTimeFromStart > TimeUntilFindReturnEmptyList)
						break;
				
			} while (true);

			return aList;
		}

	}
}
