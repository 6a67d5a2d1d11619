using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace ElvoTra.InstrumentationService.Contracts
{
    /// <summary>
    /// EndpointResolver builds the ServiceEndpoint for a given endpoint type
    /// </summary>
    public class FixedAddressEndpointResolver : EndpointResolver
    {
        /// <summary>
        /// Calls base.SetMetadataAddress directly because the override below throws. A call through
        /// this would fail during construction.
        /// </summary>
        public FixedAddressEndpointResolver(string aFixedMexAddress)
        {
            base.SetMetadataAddress(aFixedMexAddress);
        }
        /// <summary>
        /// Metadataaddress cannot be set
        /// </summary>
        /// <param name="aMetadataAddress"></param>
        public override void SetMetadataAddress(string aMetadataAddress)
        {
            throw new System.Exception("Not allowed on FixedEndpointResolver");
        }
    }
    /// <summary>
    /// Builds each endpoint address from the metadata address, so SetMetadataAddress must be called
    /// first; the default is empty.
    /// </summary>
    public class EndpointResolver : IEndpointResolver, IResolveEndpointFromMexAddress
    {
        private string metadataAddress;

        public EndpointResolver()
        {
            metadataAddress = string.Empty;
        }

        public virtual void SetMetadataAddress(string aMetadataAddress)
            => metadataAddress = aMetadataAddress;

        public ServiceEndpoint ResolveEndpoint<T>()
        {
            Type type = typeof(T);
            verifyEndpointTypeHasServiceContractAttribute(type);

            var contract = getContractDescription(type);
            var binding = WCFEndpointDictionary.GetEPBinding(typeof(T));
            var epName = WCFEndpointDictionary.Lookup(typeof(T));

            UriBuilder ub = new UriBuilder(metadataAddress.Replace("mex", epName));
            bool isDefaultPort = ub.Uri.IsDefaultPort;
            ub.Scheme = binding.Scheme;
            ub.Port = isDefaultPort ? -1 : ub.Port;

            var address = ub.ToString();

            return new ServiceEndpoint(contract, binding, new EndpointAddress(address));
        }

        /// <summary>
        /// CustomAttributes lists only attributes declared on the type itself. Both Name and
        /// Namespace must be set explicitly on the ServiceContract, or Single throws.
        /// </summary>
        private static ContractDescription getContractDescription(Type aType)
        {
            // get Attribute ServiceContract from type declaring it. Either through inheritance from some of its direct or indirect base types or interfaces. 
            // no further inheritance to inherited attributes is queried, because ServiceContracts are interfaces.
            var sca = aType.CustomAttributes.First(x => x.AttributeType == typeof(ServiceContractAttribute));

            var contractName = sca.NamedArguments.Single(x => x.MemberName == "Name");
            var contractNS   = sca.NamedArguments.Single(x => x.MemberName == "Namespace");

            return new ContractDescription(contractName.TypedValue.Value.ToString(), contractNS.TypedValue.Value.ToString());
        }

        private static void verifyEndpointTypeHasServiceContractAttribute(Type aType)
        {
            // get Attribute ServiceContract from type declaring it. Either through inheritance from some of its direct or indirect base types or interfaces. 
            // no further inheritance to inherited attributes is queried, because ServiceContracts are interfaces.
            bool typeDefinesAServiceContract = aType.CustomAttributes.Any(x => x.AttributeType == typeof(ServiceContractAttribute));
            // Checked before building the contract so that a missing attribute gives an
            // ArgumentException instead of a failure from First.
            if (!typeDefinesAServiceContract)
                throw new ArgumentException("Type must have a ServiceContractAttribute");
        }

        /// <summary>
        /// Returns the address as set, without the "mex" replacement.
        /// </summary>
        public string GetMexAddress()
        {
            return metadataAddress;
        }
    }

}
