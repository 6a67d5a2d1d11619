/*
 * Duplex channel factory that serves as the interface-reservation client. The callback object is
 * wrapped in an InstanceContext so the service can call back on it. Reserve and release calls run
 * through a call strategy built from this factory and its endpoint address. A call the strategy
 * reports as unsuccessful becomes a CommunicationException naming the contract.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.ServiceModel;
using ElvoTra.Base;

namespace ElvoTra.InstrumentationService.Contracts
{
    [ExcludeFromCodeCoverage]
    public class MutuallyExclusiveInterfacesManagement_ClientProxy : DuplexChannelFactory<IInterfaceManagement>, IInterfaceManagement
    {
        /// <summary>
        /// Set in both constructors that call the base directly; the other two constructors chain
        /// into one of them and get it from there.
        /// </summary>
        readonly ProxyCallingStrategy_SelfhealingChannel_RetryWCFCallOnce<IInterfaceManagement> CallStrategy;

        public MutuallyExclusiveInterfacesManagement_ClientProxy(IQueryInterfaceUsage aCallbackInstance, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
            this(new InstanceContext(aCallbackInstance), binding, remoteAddress)
        {
        }
        public MutuallyExclusiveInterfacesManagement_ClientProxy(IQueryInterfaceUsage aCallbackInstance, WCFConnectionInfo connectionInfo) :
            this(aCallbackInstance, connectionInfo.Binding, connectionInfo.RemoteAddress)
        {
        }
        public MutuallyExclusiveInterfacesManagement_ClientProxy(InstanceContext aCallbackInstance, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
            base(aCallbackInstance, binding, remoteAddress)
        {
            CallStrategy = new ProxyCallingStrategy_SelfhealingChannel_RetryWCFCallOnce<IInterfaceManagement>(this, this.Endpoint.Address);
        }

        public MutuallyExclusiveInterfacesManagement_ClientProxy(InstanceContext aCallbackInstance, WCFConnectionInfo connectionInfo) :
            base(aCallbackInstance, connectionInfo.Binding, connectionInfo.RemoteAddress)
        {
            CallStrategy = new ProxyCallingStrategy_SelfhealingChannel_RetryWCFCallOnce<IInterfaceManagement>(this, this.Endpoint.Address);
        }

        #region IInterfaceManagement Members

        public bool ReserveInterface(string ContractName, string ContractNamespace, Guid ReservingGuid)
        {
            bool interfaceReserved = false;
            // The lambda writes the captured local, so the service's answer is read only after the
            // strategy returns. A false result with success true means the service declined the
            // reservation; it does not mean a failed call.
            bool success = CallStrategy.CallProxyFunction((IInterfaceManagement ch) =>
            {
                interfaceReserved = ch.ReserveInterface(ContractName, ContractNamespace, ReservingGuid);
            });

            // A failed call throws instead of returning false, so callers such as
            // AccumulatingInterfaceLockHelper never count a reservation that did not reach the
            // service.
            if (!success)
            {
                throw new CommunicationException("Unable to reserve interface " + ContractName);
            }

            return interfaceReserved;
        }

        public void ReleaseInterface(string ContractName, string ContractNamespace, Guid ReservedGuid)
        {
            bool success = CallStrategy.CallProxyFunction((IInterfaceManagement ch) =>
            {
                ch.ReleaseInterface(ContractName, ContractNamespace, ReservedGuid);
            });

            if (!success)
            {
                throw new CommunicationException("Unable to release interface " + ContractName);
            }

        }



        #endregion

    }
}
