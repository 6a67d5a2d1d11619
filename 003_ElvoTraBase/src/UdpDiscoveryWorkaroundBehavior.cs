/*
 * Endpoint behavior that, on the client side only, installs an invoker for callback messages whose
 * action matches no callback operation. The invoker answers each such message with a bodiless
 * reply of MessageVersion.None. The other behavior hooks do nothing.
 */
namespace ElvoTra.Base
{
  using System;
  using System.ServiceModel.Channels;
  using System.ServiceModel.Description;
  using System.ServiceModel.Dispatcher;

  public class UdpDiscoveryWorkaroundBehavior : IEndpointBehavior
  {
    public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
    {
    }

    public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
    {
      if (clientRuntime == null)
      {
        throw new ArgumentNullException("clientRuntime");
      }

      clientRuntime.CallbackDispatchRuntime.UnhandledDispatchOperation.Invoker = new UnhandledActionOperationInvoker();
    }

    public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
    {
    }

    public void Validate(ServiceEndpoint endpoint)
    {
    }
  }

  public class UnhandledActionOperationInvoker : IOperationInvoker
  {
    public object[] AllocateInputs()
    {
      // One input slot, which the dispatcher fills with the unmatched message.
      return new object[1];
    }

    public object Invoke(object instance, object[] inputs, out object[] outputs)
    {
      outputs = new object[0];
      return Message.CreateMessage(MessageVersion.None, string.Empty);
    }

    /// <summary>
    /// Because this is true, the dispatcher calls Invoke, and the Begin/End pair below is never
    /// used.
    /// </summary>
    public bool IsSynchronous => true;

    public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
    {
      throw new NotSupportedException();
    }

    public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
    {
      throw new NotSupportedException();
    }
  }
}
