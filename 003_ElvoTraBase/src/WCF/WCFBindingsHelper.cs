/*
 * Picks net.tcp or named-pipe WCF bindings according to a developer flag and offers extension
 * methods that tune a binding. Server and metadata TCP bindings enable port sharing; the client
 * TCP binding does not. The With extensions change the binding they are given and return that same
 * instance, so they can be chained. For binding types they do not handle, they throw
 * ArgumentException.
 */
namespace ElvoTra.Base.WCF
{
  using System;
  using System.ServiceModel;
  using System.ServiceModel.Channels;
  using System.ServiceModel.Description;

  public static class WCFBindingsHelper
  {
    /// <summary>
    /// The flag is read on every access, so changing it affects only bindings created afterwards.
    /// </summary>
    public static bool   UseTCPBinding      => DeveloperFlags.InstrumentationService.UseNetTCPInsteadOfPipes;
    /// <summary>
    /// Gives "net.tcp" or "net.pipe", matching the transport chosen by the binding getters.
    /// </summary>
    public static string AllowedBindingScheme
    {
      get
      {
        if (WCFBindingsHelper.UseTCPBinding)
        {
          return Uri.UriSchemeNetTcp;
        }
        return Uri.UriSchemeNetPipe;
      }
    }

    public static Binding GetSimpleServerBinding()
    {
      if (WCFBindingsHelper.UseTCPBinding)
      {
        // Port sharing lets several TCP services listen on one port.
        return WCFBindingsHelper.getPortSharedBinding();
      }
      return WCFBindingsHelper.getNamedPipeBinding();
    }

    public static Binding GetSimpleClientBinding()
    {
      if (WCFBindingsHelper.UseTCPBinding)
      {
        return new NetTcpBinding();
      }
      return new NetNamedPipeBinding();
    }

    public static Binding WithTimeout(this Binding aBinding, TimeSpan aTimeout)
    {
      return WCFBindingsHelper.makeBindingWithTimeout(aBinding, aTimeout);
    }

    public static Binding WithInfiniteTimeout(this Binding aBinding)
    {
      // TimeSpan.MaxValue goes to the send, receive and, for TCP, reliable-session inactivity
      // timeouts alike.
      return WCFBindingsHelper.makeBindingWithTimeout(aBinding, TimeSpan.MaxValue);
    }

    public static Binding WithLargeBufferSizes(this Binding aBinding, int maxBufferSize, long maxMessageSize)
    {
      return WCFBindingsHelper.makeLargeBufferSizes(aBinding, maxBufferSize, maxMessageSize);
    }

    public static Binding WithStreamingSupport(this Binding aBinding)
    {
      return WCFBindingsHelper.makeStreamedBinding(aBinding);
    }

    private static NetTcpBinding getPortSharedBinding()
    {
      return new NetTcpBinding() { PortSharingEnabled = true };
    }

    private static NetNamedPipeBinding getNamedPipeBinding()
    {
      return new NetNamedPipeBinding();
    }

    private static Binding makeBindingWithTimeout(Binding aBinding, TimeSpan aTimeout)
    {
      if (aBinding is NetTcpBinding netTcpBinding)
      {
        netTcpBinding.SendTimeout                 = aTimeout;
        netTcpBinding.ReceiveTimeout              = aTimeout;
        // Only the TCP branch sets InactivityTimeout; the named-pipe branch sets just the send and
        // receive timeouts.
        netTcpBinding.ReliableSession.InactivityTimeout = aTimeout;

        return netTcpBinding;
      }
      
      if (aBinding is NetNamedPipeBinding netNamedPipeBinding)
      {
        netNamedPipeBinding.SendTimeout    = aTimeout;
        netNamedPipeBinding.ReceiveTimeout = aTimeout;

        return netNamedPipeBinding;
      }

      // This message is used for finite timeouts too, since WithTimeout shares this method.
      throw new ArgumentException(aBinding.GetType().Name + " cannot be made infinite...");
    }

    private static Binding makeLargeBufferSizes(Binding aBinding, int maxBufferSize, long maxMessageSize)
    {
      if (aBinding is NetTcpBinding netTcpBinding)
      {
        netTcpBinding.MaxReceivedMessageSize = maxMessageSize;
        netTcpBinding.MaxBufferSize = maxBufferSize;

        return netTcpBinding;
      }

      if (aBinding is NetNamedPipeBinding netNamedPipeBinding)
      {
        netNamedPipeBinding.MaxReceivedMessageSize = maxMessageSize;
        netNamedPipeBinding.MaxBufferSize = maxBufferSize;

        return netNamedPipeBinding;
      }

      // A CustomBinding is changed only through its connection-oriented transport element, if it
      // has one. Without such an element it comes back unchanged and no exception is thrown.
      if (aBinding is CustomBinding customBinding)
      {
        var connectionOrientedTransportBindingElement = customBinding.Elements.Find<ConnectionOrientedTransportBindingElement>();
        if (connectionOrientedTransportBindingElement != null)
        {
          connectionOrientedTransportBindingElement.MaxReceivedMessageSize = maxMessageSize;
          connectionOrientedTransportBindingElement.MaxBufferSize = maxBufferSize;
        }
        return aBinding;
      }
      
      throw new ArgumentException(aBinding.GetType().Name + " cannot have large buffer/message sizes");
    }
    

    private static Binding makeStreamedBinding(Binding aBinding)
    {
      if (aBinding is NetTcpBinding netTcpBinding)
      {
        // Streamed mode transfers message bodies as streams instead of buffering them whole.
        netTcpBinding.TransferMode = TransferMode.Streamed;

        return netTcpBinding;
      }

      if (aBinding is NetNamedPipeBinding netNamedPipeBinding)
      {
        netNamedPipeBinding.TransferMode = TransferMode.Streamed;

        return netNamedPipeBinding;
      }

      throw new ArgumentException(aBinding.GetType().Name + " cannot have Streaming support");
    }

    public static Binding GetMetadataExchangeBinding()
    {
      if (UseTCPBinding)
      {
        // The mex TCP binding is a CustomBinding. Port sharing is enabled on it to match the
        // port-shared server binding from GetSimpleServerBinding.
        var result = (CustomBinding) MetadataExchangeBindings.CreateMexTcpBinding();
        result.Elements.Find<TcpTransportBindingElement>().PortSharingEnabled = true;
        return result;
      }
      return MetadataExchangeBindings.CreateMexNamedPipeBinding();
    }
  }
}
