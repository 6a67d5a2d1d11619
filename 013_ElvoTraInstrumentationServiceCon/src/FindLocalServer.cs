/*
 * Checks whether the instrumentation Windows service is running on this machine. If it is, reads
 * the server info and hosted services through the injected info provider at the local host name.
 * FindServer queries the service controller and fills ServerInfoCache on success. FindService uses
 * that cache only as a gate: it calls FindServer first while the cache is null, then re-reads the
 * hosted services on every call. The provider's host address is set right before each read, since
 * the provider keeps only the last address set.
 */
using System;
using System.Collections.Generic;

using System.ServiceProcess;

using ElvoTra.Base;
using ElvoTra.Base.WCF;


namespace ElvoTra.InstrumentationService.Contracts
{
    public class FindLocalServer : IWITecInstrumentationServerFinder
    {
		/// <summary>
		/// Bound to the service name and to the local host name captured in the constructor.
		/// </summary>
		private readonly ServiceController SvcCtrl;

		/// <summary>
		/// Set the first time FindServer reads a "Hardware Server" description and never reset.
		/// After that first success, FindService no longer checks whether the Windows service is
		/// still running.
		/// </summary>
		private HardwareServiceInfo ServerInfoCache;

		private readonly string machineName;

		private readonly ILogger Protocol;
		private readonly IAdjustableHostAddressHardwareServiceInfoProvider InfoProvider;


        public FindLocalServer(IAdjustableHostAddressHardwareServiceInfoProvider aInfoProvider, ILogger aLogger = null)
        {
            machineName = System.Net.Dns.GetHostName();

            SvcCtrl = new ServiceController("ElvoTra Instrumentation Service", machineName);

            Protocol = aLogger ?? new DummyLogger();

            InfoProvider = aInfoProvider;

            Protocol.Log("FindLocalServer creation", LogLevel.Info);

            ServerInfoCache = null;
        }


        public List<HardwareServiceInfo> FindServer()
        {
            List<HardwareServiceInfo> aServiceList = new List<HardwareServiceInfo>();
			
            try
            {
                // Refresh discards the controller's cached status, so Status reflects the service
                // now rather than at an earlier call.
                SvcCtrl.Refresh();

                if (SvcCtrl.Status != ServiceControllerStatus.Running)
                {
                    Protocol.Log(string.Format("FindServer(): Server not running on Machine {0}", machineName), LogLevel.Info);
                    return aServiceList;
                }
            }
            catch (InvalidOperationException)
			{
				// ServiceController throws InvalidOperationException when the service is not
				// installed or the machine can't be reached. Both cases count as no server.
				Protocol.Log(string.Format("FindServer(): could not locate {0} on Machine {1}", "ElvoTra Instrumentation Service", machineName), LogLevel.Info);
                return aServiceList;
            }

			if (InfoProvider != null)
			{
				InfoProvider.SetHostAddress(WCFBindingsHelper.AllowedBindingScheme + "://" + machineName + "/ElvoTraInstrumentationService/HardwareServiceInfos");

                HardwareServiceInfo aHWServerInfo = InfoProvider.GetHardwareServiceInfos();

                if (aHWServerInfo.ServiceDescription.Equals("Hardware Server"))
				{
                    // Hosted services are dropped from the returned server entry, because
                    // FindService reads them again.
                    aHWServerInfo.HostedServices.Clear();
                    aServiceList.Add(aHWServerInfo);

                    ServerInfoCache = aHWServerInfo;
					Protocol.Log("Read infos about " + machineName + " Hardware Server", LogLevel.Info);
				}
				else
				{
					Protocol.Log("No infos about " + machineName + " Hardware Server read", LogLevel.Info);
				}
			}
			else
			{
				Protocol.Log("Could not read Service Infos. No Info Provider found", LogLevel.Info);
			}
			return aServiceList;
		}

        public List<HardwareServiceInfo> FindService(string ServiceName, string  ServiceType)
        {
            List<HardwareServiceInfo> aServiceList = new List<HardwareServiceInfo>();

            if (ServerInfoCache == null)
            {
                FindServer();
            }

            if (ServerInfoCache == null)
            {
                Protocol.Log("No Server Info -> No Services to find", LogLevel.Info);
                return aServiceList;
            }


			if (InfoProvider != null)
			{
				InfoProvider.SetHostAddress(WCFBindingsHelper.AllowedBindingScheme + "://" + machineName + "/ElvoTraInstrumentationService/HardwareServiceInfos");

                HardwareServiceInfo aProviderInfos = InfoProvider.GetHardwareServiceInfos();
                foreach (HardwareServiceInfo aTestedService in aProviderInfos.HostedServices)
				{
					// Unlike FindLocalAndRemoteServer, the Online test here applies to each hosted
					// service, not to the server.
					if (aTestedService.State == HardwareConnectionState.Online)
					{
						// "*" matches anything only as the whole argument. Otherwise Typename and
						// ServiceName are compared case-insensitively.
						if (ServiceType.Equals("*") || ServiceType.Equals(aTestedService.Typename, StringComparison.InvariantCultureIgnoreCase))
						{
							if (ServiceName.Equals("*") || ServiceName.Equals(aTestedService.ServiceName, StringComparison.InvariantCultureIgnoreCase))
							{
								aServiceList.Add(aTestedService);
							}
						}
					}
				}
                Protocol.Log(String.Format("Read infos about " + machineName + " Services ({0}). {1} matches", aProviderInfos.HostedServices.Count, aServiceList.Count), LogLevel.Info);
            }
            else
			{
				Protocol.Log("Could not read Service Infos. No Info Provider found", LogLevel.Info);
			}

            return aServiceList;
        }
    }
}
