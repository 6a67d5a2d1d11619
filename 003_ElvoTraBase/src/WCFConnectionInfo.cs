/*
 * Holds a binding and remote address pair, taken either from explicit values or from a
 * ServiceEndpoint. It also carries a FailureEvent that WCFFailure raises with a sender and a text.
 */
namespace ElvoTra.Base
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.ServiceModel;
  using System.ServiceModel.Channels;
  using System.ServiceModel.Description;

  [ExcludeFromCodeCoverage]
  public class WCFConnectionInfo
  {
    public Binding         Binding;
    public EndpointAddress RemoteAddress;

    public event Action<object, string> FailureEvent;

    public void WCFFailure(object sender, string failureInfo)
    {
      // With no subscribers the call does nothing.
      if (this.FailureEvent != null)
      {
        this.FailureEvent(sender, failureInfo);
      }
    }

    public WCFConnectionInfo(Binding binding, EndpointAddress remoteAddress)
    {
      this.Binding       = binding;
      this.RemoteAddress = remoteAddress;
    }

    /// <summary>
    /// A null serviceEndpoint throws NullReferenceException here.
    /// </summary>
    public WCFConnectionInfo(ServiceEndpoint serviceEndpoint)
    {
      this.Binding       = serviceEndpoint.Binding;
      this.RemoteAddress = serviceEndpoint.Address;
    }
  };
}
