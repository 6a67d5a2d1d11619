/*
 * Resolves a WCF ServiceEndpoint for the contract type given as the generic argument T.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace ElvoTra.InstrumentationService.Contracts
{
    public interface IEndpointResolver
    {
        ServiceEndpoint ResolveEndpoint<T>(); 
    }
}
