/*
 * Callback contract that clients implement to receive hardware-service notifications. Every
 * operation is one-way, so the service sends without waiting for a reply or fault. The change
 * notice carries the current DLL list, while the added and removed notices carry no data.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace ElvoTra.InstrumentationService.Contracts
{
    [ServiceContract(Name = "IHardwareServicesChanged", Namespace = "ElvoTra.InstrumentationService.Contracts")]
    public interface IHardwareServicesChanged
    {
        [OperationContract(IsOneWay = true)]
        void HardwareServicesChanged(List<HardwareSupportDLLInformation> CurrentHWInfos);
        [OperationContract(IsOneWay = true)]
        void HardwareServiceInstancesAdded();
        [OperationContract(IsOneWay = true)]
        void HardwareServiceInstancesRemoved();
    }
}
