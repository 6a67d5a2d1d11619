/*
 * Request-reply WCF queries returning supported hardware info, a list of the last errors, service
 * assembly info, and a bool telling whether the configured service hosts for a hardware class
 * description are open.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;


namespace ElvoTra.InstrumentationService.Contracts
{
    [ServiceContract(Name = "IWITInstrSvcConfiguration", Namespace = "ElvoTra.InstrumentationService.Contracts")]
    public interface IWITInstrSvcConfiguration
    {
        [OperationContract]
        SupportedHardwareInfo GetSupportedHWInfos();

        [OperationContract]
        List<string> GetLastErrorList();

        [OperationContract]
        AssemblyInfos GetServiceInfos();
        
        [OperationContract]
        bool AreAllConfiguredServicesHostsOpen(string hardwareClassDescription);

    }
}
