/*
 * WCF client for the configuration contract. Each member forwards straight to the ClientBase
 * channel with no added logic, so results come back as the service sends them. Communication and
 * fault exceptions reach the caller unhandled.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;

namespace ElvoTra.InstrumentationService.Contracts
{
    [ExcludeFromCodeCoverage]
    public class ElvoTraInstrumentationServiceConfiguration_ClientProxy : ClientBase<IWITInstrSvcConfiguration>, IWITInstrSvcConfiguration
    {
        /// <summary>
        /// The parameterless and name-taking constructors read their endpoint from the application
        /// configuration; the third takes the binding and address directly.
        /// </summary>
        public ElvoTraInstrumentationServiceConfiguration_ClientProxy()
        {
        }

        public ElvoTraInstrumentationServiceConfiguration_ClientProxy(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public ElvoTraInstrumentationServiceConfiguration_ClientProxy(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        #region IWITInstrSvcConfiguration Members

        public AssemblyInfos GetServiceInfos()
        {
            return Channel.GetServiceInfos();
        }

        public bool AreAllConfiguredServicesHostsOpen(string hardwareClassDescription)
        {
            return Channel.AreAllConfiguredServicesHostsOpen(hardwareClassDescription);
        }

        public SupportedHardwareInfo GetSupportedHWInfos()
        {
            return Channel.GetSupportedHWInfos();
        }

        public List<string> GetLastErrorList()
        {
            return Channel.GetLastErrorList();
        }

        #endregion
    }
}
