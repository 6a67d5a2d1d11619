/*
 * Lists the online hardware services hosted on one named machine, leaving out the instrumentation
 * service's own entry. FindAllServices points the provider at the machine's info address and reads
 * it once per call, and nothing is cached.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using ElvoTra.Base;
using ElvoTra.Base.WCF;

namespace ElvoTra.InstrumentationService.Contracts
{
    public class ServiceFinderOnMachine : IWITecInstrumentationServiceFinder
    {
        private readonly IAdjustableHostAddressHardwareServiceInfoProvider infoProvider;
        private readonly ILogger logger;
        private readonly string machineName;

        public ServiceFinderOnMachine(MachineNameClass aMachineNameClass, IAdjustableHostAddressHardwareServiceInfoProvider aInfoProvider, ILogger aLogger)
        {
            // A null aMachineNameClass fails here with a NullReferenceException, before the other
            // arguments are checked.
            machineName = aMachineNameClass.MachineName;

            infoProvider = aInfoProvider ?? throw new ArgumentNullException("aInfoProvider");
            logger = aLogger ?? throw new ArgumentNullException("aLogger");
        }

        public List<HardwareServiceInfo> FindAllServices()
        {
            List<HardwareServiceInfo> aServiceList = new List<HardwareServiceInfo>();

            infoProvider.SetHostAddress(WCFBindingsHelper.AllowedBindingScheme + "://" + machineName + "/ElvoTraInstrumentationService/HardwareServiceInfos");

            HardwareServiceInfo aProviderInfos;
            try
            {
                aProviderInfos = infoProvider.GetHardwareServiceInfos();
                // Null, not an empty list, means the machine reported no services or the call
                // raised a CommunicationException. An empty list means services exist but none of
                // them qualifies.
                if (aProviderInfos.HostedServices.Count == 0)
                {
                    return null;
                }
            }
            catch (CommunicationException)
            {
                return null;
            }

            foreach (HardwareServiceInfo aTestedService in aProviderInfos.HostedServices)
            {
                // The type name comparison is exact and case-sensitive. Only services that are
                // Online are kept.
                if (aTestedService.Typename != "ElvoTra.InstrumentationService.CWITecInstrumentationService" && aTestedService.State == HardwareConnectionState.Online)
                {
                    aServiceList.Add(aTestedService);
                }
            }
            logger.Log(string.Format("Read infos about " + machineName + " Services ({0}). {1} matches", aProviderInfos.HostedServices.Count, aServiceList.Count), LogLevel.Info);

            return aServiceList;
        }
    }
}
