/*
 * Puts service endpoints into named groups, DefaultGroup if none is given, and answers whether a
 * client id may use an endpoint, found by the current operation context or by contract name and
 * namespace.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace ElvoTra.InstrumentationService.Contracts
{
    public interface IEndpointAccessManager
    {
        void AddEndpointToMutualExclusiveGroup(ServiceEndpoint aEndpoint, string aGroupName = "DefaultGroup");
        bool IsAccessToEndpointAllowed(OperationContext aOpCtx, Guid aOperationClientId);
        bool IsAccessToEndpointAllowed(string ContractName, string ContractNamespace, Guid aOperationClientId);
    }
}
