/*
 * WCF client for service instance management whose members are implemented explicitly. They are
 * therefore callable only through an IServiceInstanceManagement reference, and each one forwards
 * to the ClientBase channel.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

namespace ElvoTra.InstrumentationService.Contracts
{
    public class ServiceInstanceManagementClient : ClientBase<IServiceInstanceManagement>, IServiceInstanceManagement
    {
        public ServiceInstanceManagementClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
            base(binding, remoteAddress) { }

        /// <summary>
        /// Returns the channel's own task directly; unlike the control proxy, no Task.Run wrapper
        /// is added.
        /// </summary>
        Task<IEnumerable<AvailableHardwareInfo>> IServiceInstanceManagement.GetAvailableHardwareInfos(string fromServiceClass)
        {
            return Channel.GetAvailableHardwareInfos(fromServiceClass);
        }
        void IServiceInstanceManagement.ServiceConfigurationUpdated(string forServiceClass)
        {
            Channel.ServiceConfigurationUpdated(forServiceClass);
        }

        void IServiceInstanceManagement.UpdateServiceInstancesWithAvailableHardware(string forServiceClass)
        {
            Channel.UpdateServiceInstancesWithAvailableHardware(forServiceClass);
        }
    }
}
