/*
 * Downloads the WSDL metadata published at a metadata exchange address and looks up endpoints in
 * it by contract name. SetMetadataAddress imports all endpoints into ServiceEndpointsAtMexAddress.
 * Every ResolveEndpoint variant searches that collection and returns null while nothing is loaded.
 * The fixed-address subclass calls SetMetadataAddress before each lookup, so its callers need no
 * setup step, and the same-address check stops that from downloading the metadata again each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.ServiceModel.Description;
using ElvoTra.Base;
using ElvoTra.Base.WCF;


namespace ElvoTra.InstrumentationService.Contracts
{
  [Obsolete("Geht nur mit WCF Discovery")]
  public class ResolveEndpointFromMexAddress : IResolveEndpointFromMexAddress
  {
    /// <summary>
    /// Null until a download succeeds, and set back to null when the import fails.
    /// </summary>
    ServiceEndpointCollection ServiceEndpointsAtMexAddress;
    string MexAddress;

    public ResolveEndpointFromMexAddress()
    {
      MexAddress = string.Empty;
    }

    public virtual void SetMetadataAddress(string aMetadataAddress)
    {
      if(string.IsNullOrEmpty(aMetadataAddress))
      {
				throw new ArgumentException("aMexAddress must not be empty");
			}
      // Repeated calls with the same address, in any letter case, reuse the endpoints already
      // loaded.
      if(aMetadataAddress.Equals(MexAddress, StringComparison.InvariantCultureIgnoreCase))
      {
        return;
      }

      // The address is stored before the download, and the catch below reverts it on failure.
      MexAddress = aMetadataAddress;
			MetadataExchangeClient mexClient = new MetadataExchangeClient(WCFBindingsHelper.WithLargeBufferSizes(WCFBindingsHelper.GetMetadataExchangeBinding(), 2097152, 2097152L));
      try
      {
        WsdlImporter aWSDLImporter = new WsdlImporter(mexClient.GetMetadata(new System.ServiceModel.EndpointAddress(MexAddress)));
        ServiceEndpointsAtMexAddress = aWSDLImporter.ImportAllEndpoints();
      }
      catch(InvalidOperationException e)
      {
        Base.Logger.Instance.Log(string.Format("ResolveEndpointFromMexAddress.SetMetadataAddress: Can not resolve endpoints from Mex-Address {0}. Endpoint Resolving can not work. Caught {1}", aMetadataAddress, e), Base.LogLevel.Info);
        // Clearing the address lets the next call with the same address retry instead of returning
        // early.
        MexAddress = string.Empty;
        ServiceEndpointsAtMexAddress = null;
      }
    }

    public string GetMexAddress()
    {
      return MexAddress;
    }

    public virtual ServiceEndpoint ResolveEndpoint<T>()
    {
      if(ServiceEndpointsAtMexAddress == null)
      {
        return null;
      }
      try
      {
        // Only the simple contract name is compared, so namespaces are ignored and same-named
        // interfaces from different namespaces are not told apart.
        return ServiceEndpointsAtMexAddress.Where(ep => ep.Contract.Name == typeof(T).Name).FirstOrNull();
      }
      catch(Exception e)
      {
        Base.Logger.Instance.Log(string.Format("ResolveEndpointFromMexAddress.ResolveEndpoint: Can not resolve endpoint of type {0}/{1}. Caught {2}", typeof(T).Name, typeof(T).Namespace, e), Base.LogLevel.Info);
        return null;
      }
    }

    public virtual ServiceEndpoint ResolveEndpoint(Type interfaceType)
    {
      if(ServiceEndpointsAtMexAddress == null)
      {
        return null;
      }
      try
      {
        return ServiceEndpointsAtMexAddress.Where(ep => ep.Contract.Name == interfaceType.Name).FirstOrNull();
      }
      catch(Exception e)
      {
        Base.Logger.Instance.Log(string.Format("ResolveEndpointFromMexAddress.ResolveEndpoint: Can not resolve endpoint of type {0}/{1}. Caught {2}", interfaceType.Name, interfaceType.Namespace, e), Base.LogLevel.Info);
        return null;
      }
    }

    public virtual List<ServiceEndpoint> ResolveEndpoints(Type interfaceType)
    {
      if(ServiceEndpointsAtMexAddress == null)
      {
        return null;
      }
      try
      {
        // Returns an empty list when no contract matches, but null when no metadata is loaded or
        // the lookup throws.
        return ServiceEndpointsAtMexAddress.Where(p => p.Contract.Name == interfaceType.Name).ToList();
      }
      catch(Exception e)
      {
        Base.Logger.Instance.Log(string.Format("ResolveEndpointFromMexAddress.ResolveEndpoint: Can not resolve endpoints of type {0}/{1}. Caught {2}", interfaceType.Name, interfaceType.Namespace, e), Base.LogLevel.Info);
        return null;
      }
    }

    public virtual ServiceEndpoint ResolveEndpoint(string InterfaceName, string InterfaceNamespace)
    {
      if(ServiceEndpointsAtMexAddress == null)
      {
        return null;
      }
      try
      {
        // ServiceEndpointCollection.Find with a qualified name matches both the contract name and
        // the namespace, unlike the Type-based overloads.
        return ServiceEndpointsAtMexAddress.Find(new XmlQualifiedName(InterfaceName, InterfaceNamespace));
      }
      catch(Exception e)
      {
        Base.Logger.Instance.Log(string.Format("ResolveEndpointFromMexAddress.ResolveEndpoint: Can not resolve endpoint {0}/{1}. Caught {2}", InterfaceName, InterfaceNamespace, e), Base.LogLevel.Info);
        return null;
      }
    }
  }

  /// <summary>
  /// Each override first loads metadata from the address given at construction. SetMetadataAddress
  /// is not overridden, so a caller can still load another address, and the next lookup replaces it
  /// with the fixed one.
  /// </summary>
  [Obsolete("Geht nur mit WCF Discovery")]
  public class ResolveEndpointFromFixedMexAddress : ResolveEndpointFromMexAddress
  {
    private readonly string FixedMexAddress;

    public ResolveEndpointFromFixedMexAddress(string aFixedMexAddress)
    {
      if(string.IsNullOrEmpty(aFixedMexAddress))
      {
        throw new ArgumentException("aFixedMexAddress must not be empty");
      }
      FixedMexAddress = aFixedMexAddress;
    }

    public override ServiceEndpoint ResolveEndpoint<T>()
    {
      // After the first successful load this returns at once through the same-address check. After
      // a failed load it downloads again.
      base.SetMetadataAddress(FixedMexAddress);
      return base.ResolveEndpoint<T>();
    }

    public override ServiceEndpoint ResolveEndpoint(string InterfaceName, string InterfaceNamespace)
    {
      base.SetMetadataAddress(FixedMexAddress);
      return base.ResolveEndpoint(InterfaceName, InterfaceNamespace);
    }

    public override ServiceEndpoint ResolveEndpoint(Type interfaceType)
    {
      base.SetMetadataAddress(FixedMexAddress);
      return base.ResolveEndpoint(interfaceType);
    }

    public override List<ServiceEndpoint> ResolveEndpoints(Type interfaceType)
    {
      base.SetMetadataAddress(FixedMexAddress);
      return base.ResolveEndpoints(interfaceType);
    }
  }
}
