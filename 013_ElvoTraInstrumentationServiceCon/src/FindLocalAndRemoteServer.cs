/*
 * Finds one instrumentation server on the network by WCF UDP discovery, then asks it through the
 * injected info provider which hardware servers it knows about, so later service lookups can query
 * each of them. FindServer fills ServerInfoListCache, and FindService reads that cache, calling
 * FindServer first while the cache is still null. Both methods share the provider's host address
 * as state. Each query sets it with SetHostAddress immediately before GetHardwareServiceInfos, so
 * nothing else may change the address between those two calls.
 */
using System;
using System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.Base.WCF;
using System.ServiceModel.Discovery;
using System.ServiceModel.Description;
using System.Linq;

namespace ElvoTra.InstrumentationService.Contracts
{
	public class FindLocalAndRemoteServer : IWITecInstrumentationServerFinder
	{
		/// <summary>
		/// A zero or negative value, such as the constructor's default of 0 seconds, makes
		/// FindServer fall back to a 5 second discovery window.
		/// </summary>
		TimeSpan maxServerFindDuration;
		private readonly ILogger Protocol;
		private readonly IAdjustableHostAddressHardwareServiceInfoProvider InfoProvider;

		/// <summary>
		/// Stays null until a FindServer call gets past discovery and the provider check. Once it
		/// is set, even to an empty list, FindService no longer triggers discovery.
		/// </summary>
		List<HardwareServiceInfo> ServerInfoListCache;

		public FindLocalAndRemoteServer(IAdjustableHostAddressHardwareServiceInfoProvider aInfoProvider, ILogger aLogger = null, int FindTimeoutSec = 0)
		{
			// A null provider is accepted. FindServer then still runs discovery but returns an
			// empty list, and FindService returns an empty list as well.
			InfoProvider = aInfoProvider;
			Protocol = aLogger ?? new DummyLogger();

			Protocol.Log("FindLocalAndRemoteServer creation", LogLevel.Info);

			ServerInfoListCache = null;
			maxServerFindDuration = TimeSpan.FromSeconds(FindTimeoutSec);
		}

		public List<HardwareServiceInfo> FindServer()
		{
			List<HardwareServiceInfo> ServerInfoList = new List<HardwareServiceInfo>();

			DiscoveryClient aDiscoveryClient = new DiscoveryClient(new UdpDiscoveryEndpoint());
			aDiscoveryClient.Endpoint.EndpointBehaviors.Add(new UdpDiscoveryWorkaroundBehavior());

			FindCriteria findCriteria = new FindCriteria(typeof(IMetadataExchange));
			// Ticks > 0 tests for a positive duration. For example, FindTimeoutSec = 0 gives
			// TimeSpan.Zero and therefore a 5 second search.
			findCriteria.Duration = maxServerFindDuration.Ticks > 0 ? maxServerFindDuration : TimeSpan.FromSeconds(5);
			// Discovery stops at the first matching endpoint, so when several servers are on the
			// network only one of them is used.
			findCriteria.MaxResults = 1;

			findCriteria.Scopes.Add(new Uri("urn:ElvoTra:HardwareServer:CWITecInstrumentationService"));

			Protocol.Log(String.Format("Starting Server-Find, maximum Duration = {0}", findCriteria.Duration), LogLevel.Info);
			FindResponse aFindResponse = aDiscoveryClient.Find(findCriteria);

			Protocol.Log(String.Format("Server-Find done. {0} Server found",aFindResponse.Endpoints.Count), LogLevel.Info);
			if (aFindResponse.Endpoints.Count <= 0)
			{
				return ServerInfoList;
			}

			// Only the host part of the discovered endpoint is kept. The info address is rebuilt
			// from it with the binding scheme and the fixed path below.
			string ServerAddress = aFindResponse.Endpoints.First().Address.Uri.Host;

			if(InfoProvider == null)
			{
				Protocol.Log("Could not read Service Infos. No Info Provider found", LogLevel.Info);
				return ServerInfoList;
			}

			Protocol.Log(String.Format("Reading Server Info from Server {0}", ServerAddress), LogLevel.Info);

			InfoProvider.SetHostAddress(WCFBindingsHelper.AllowedBindingScheme + "://" + ServerAddress + "/ElvoTraInstrumentationService/HardwareServiceInfos");
			HardwareServiceInfo aServerInfo = InfoProvider.GetHardwareServiceInfos();
			// FindAll builds a new list, so the hardware servers picked here survive the Clear on
			// the next line.
			List<HardwareServiceInfo> HWSInfos = aServerInfo.HostedServices.FindAll(SvcInfo => SvcInfo.ServiceDescription.Equals("Hardware Server"));
			// The server entry is returned without its nested service list, because FindService
			// fetches the services afresh from each server.
			aServerInfo.HostedServices.Clear();

			if(aServerInfo.ServiceDescription.Equals("Hardware Server"))
			{
				ServerInfoList.Add(aServerInfo);
				foreach (var asvc in HWSInfos)
				{
					// A hardware server whose name matches this machine's host name is moved to
					// the front, ahead of the discovered server. For example, discovered A hosting
					// B (local) and C gives [B, A, C]. If several names match, the last one ends
					// up first.
					if (asvc.ServiceName.Equals(System.Net.Dns.GetHostName(), StringComparison.InvariantCultureIgnoreCase))
					{
						ServerInfoList.Insert(0, asvc);
					}
					else
					{
						ServerInfoList.Add(asvc);
					}
				}
				Protocol.Log(String.Format("Read infos about all known Hardware Server"), LogLevel.Info);
			}
			else
			{
				Protocol.Log("No Hardware Server Info read", LogLevel.Info);
			}

			// A copy is cached, so callers that change the returned list don't alter what
			// FindService iterates. The cache is also set when the description did not match,
			// leaving an empty but non-null list.
			ServerInfoListCache = new List<HardwareServiceInfo>(ServerInfoList);

			return ServerInfoList;
		}

		public List<HardwareServiceInfo> FindService(string ServiceName, string ServiceType)
		{
			List<HardwareServiceInfo> aServiceList = new List<HardwareServiceInfo>();

			if (ServerInfoListCache == null)
			{
				FindServer(); 
			}

			// Still null when FindServer returned early, either because nothing was discovered or
			// because there is no provider.
			if(ServerInfoListCache == null)
			{
				Protocol.Log("No Server Info -> No Services to find", LogLevel.Info);
				return aServiceList;
			}

			if (InfoProvider == null)
			{
				Protocol.Log("Could not read Service Infos. No Info Provider found", LogLevel.Info);
				return aServiceList;
			}

			foreach (var SrvInfo in ServerInfoListCache)
			{
				// This state is the one cached by FindServer and is not re-read here.
				if (SrvInfo.State != HardwareConnectionState.Online)
				{
					Protocol.Log(String.Format("Skipping Info-Read from {0} because it is {1}", SrvInfo.ServiceName, SrvInfo.State), LogLevel.Info);
					continue;
				}
				
				// The cached server's ServiceName is used as the host name of its info address.
				InfoProvider.SetHostAddress(WCFBindingsHelper.AllowedBindingScheme + "://" + SrvInfo.ServiceName + "/ElvoTraInstrumentationService/HardwareServiceInfos");

				int aCounter = 0;
				HardwareServiceInfo aProviderInfos = InfoProvider.GetHardwareServiceInfos();
				foreach (HardwareServiceInfo aTestedService in aProviderInfos.HostedServices)
				{
					// "*" acts as a wildcard only when it is the whole argument, not as a pattern.
					// Any other value is compared case-insensitively, and both type and name must
					// match.
					if (ServiceType.Equals("*") || ServiceType.Equals(aTestedService.Typename, StringComparison.InvariantCultureIgnoreCase))
					{
						if (ServiceName.Equals("*") || ServiceName.Equals(aTestedService.ServiceName, StringComparison.InvariantCultureIgnoreCase))
						{
							aServiceList.Add(aTestedService);
							aCounter++;
						}
					}
				}
				Protocol.Log(String.Format("Read infos about Services on {0} ({1}). {2} matches", SrvInfo.ServiceName, aProviderInfos.HostedServices.Count, aCounter), LogLevel.Info);
			}
			return aServiceList;
		}
	}
}
