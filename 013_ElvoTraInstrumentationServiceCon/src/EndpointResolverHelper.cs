/*
 * Extension that resolves the endpoint for contract T and returns its address and binding as a
 * pair. It throws a general Exception naming T and its namespace when the resolver returns null.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ElvoTra.InstrumentationService.Contracts
{
    public static class EndpointResolverHelper
    {
        public static (EndpointAddress, Binding) AB<T>(this IEndpointResolver resolver)
        {
            var ep = resolver.ResolveEndpoint<T>();
            if (ep == null)
                throw new System.Exception(typeof(T).Name + "-Endpoint (in " + typeof(T).Namespace + ") not found");
            return (ep.Address, ep.Binding);
        }
    }
}
