/*
 * WCF contract for querying the available hardware of a service class and updating service
 * instances from it. The ServiceKnownType attributes let the serializer carry the listed
 * AvailableHardwareInfo subtypes inside the returned sequence.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading.Tasks;

namespace ElvoTra.InstrumentationService.Contracts
{
    [ServiceContract(Name = "IServiceInstanceManagement", Namespace = "ElvoTra.InstrumentationService.Contracts")]
    [ServiceKnownType(typeof(NotAvailableHardwareInfo))]
    [ServiceKnownType(typeof(AvailableSpecCameraInfo))]
    [ServiceKnownType(typeof(AvailableSpectrographInfo))]
    public interface IServiceInstanceManagement
    {
        /// <summary>
        /// May fault with InstanceManagementFunctionCurrentlyNotPossibleException, as may the
        /// update operation; ServiceConfigurationUpdated declares no fault. Returning Task lets the
        /// service implement it asynchronously.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InstanceManagementFunctionCurrentlyNotPossibleException))]
        Task<IEnumerable<AvailableHardwareInfo>> GetAvailableHardwareInfos(string fromServiceClass);
        [OperationContract]
        void ServiceConfigurationUpdated(string forServiceClass);
        [OperationContract]
        [FaultContract(typeof(InstanceManagementFunctionCurrentlyNotPossibleException))]
        void UpdateServiceInstancesWithAvailableHardware(string forServiceClass);
    }
}
