/*
 * Duplex subscription contract: clients subscribe or unsubscribe by an event operation name, and
 * the service reaches them through the IHardwareServicesChanged callback on their channel.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace ElvoTra.InstrumentationService.Contracts
{
    [ServiceContract(Name = "IWITInstrSvcHWChangedSubscriptionService", Namespace = "ElvoTra.InstrumentationService.Contracts", CallbackContract = typeof(IHardwareServicesChanged))]
    public interface IWITInstrSvcHWChangedSubscriptionService
    {
        [OperationContract]
        void Subscribe(string eventOperation);

        [OperationContract]
        void Unsubscribe(string eventOperation);
    }
}
