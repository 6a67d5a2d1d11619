/*
 * Contracts for reserving and releasing a service interface, identified by contract name and
 * namespace, on behalf of a client Guid. The public WCF contract gets its callback from the duplex
 * channel, while the internal variant takes the IQueryInterfaceUsage object as an explicit
 * parameter.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace ElvoTra.InstrumentationService.Contracts
{
    /// <summary>
    /// CallbackContract makes this contract duplex: a client must supply an IQueryInterfaceUsage
    /// implementation when it connects.
    /// </summary>
    [ServiceContract(Name = "IInterfaceManagement", Namespace = "ElvoTra.InstrumentationService.Contracts", CallbackContract = typeof(IQueryInterfaceUsage))]
    public interface IInterfaceManagement
    {
        [OperationContract]
        bool ReserveInterface(string ContractName, string ContractNamespace, Guid ReservingGuid);

        [OperationContract]
        void ReleaseInterface(string ContractName, string ContractNamespace, Guid ReservedGuid);
    }

    public interface IInterfaceManagement_Internal
    {
        bool ReserveInterface(string ContractName, string ContractNamespace, Guid ReservingGuid, IQueryInterfaceUsage callbackObject);

        void ReleaseInterface(string ContractName, string ContractNamespace, Guid ReservedGuid);
    }

    //Only used for internal command call to get acutal reserving information. Same name as other callback to make sure the endpoints can communicate. 
    [System.ServiceModel.ServiceContractAttribute(Name = "IQueryInterfaceUsage", Namespace = "ElvoTra.InstrumentationService.Contracts")]
    public interface IQueryInterfaceUsage
    {
        /// <summary>
        /// One-way, so a call names the contract and returns without waiting for the receiver.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void PingOfLife(string ContractName, string ContractNamespace);
    }
}
