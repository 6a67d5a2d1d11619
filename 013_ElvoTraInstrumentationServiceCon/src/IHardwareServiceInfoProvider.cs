/*
 * WCF service contract with one request-reply operation that returns a HardwareServiceInfo; the
 * explicit Name and Namespace fix the contract's identity on the wire.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace ElvoTra.InstrumentationService.Contracts
{
    [ServiceContract(Name = "IHardwareServiceInfoProvider", Namespace = "ElvoTra.InstrumentationService.Contracts")]
    public interface IHardwareServiceInfoProvider
    {
        [OperationContract]
        HardwareServiceInfo GetHardwareServiceInfos();
    }
}
