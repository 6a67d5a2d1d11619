/*
 * Runs a caller's action against a WCF client proxy that a supplied factory function creates on
 * demand and that is dropped after every call. CallProxyFunction gets the proxy from openProxy,
 * runs the action, and closes it with closeProxy. Its finally block then calls finallyProxy, which
 * aborts any proxy not yet closed and clears the field. Any exception except
 * ActionNotSupportedException counts as a connection error, fires the optional callback and makes
 * the call return false.
 */
namespace ElvoTra.Base
{
  using System;
  using System.ServiceModel;

  public class ProxyHelper<TI>
  where TI : class
  {
    private          ClientBase<TI> proxy;
    private readonly Func<ClientBase<TI>> openProxyFunction;
    private readonly Action               onCommunicationErrorCallback;

    public ProxyHelper(Func<ClientBase<TI>> aOpenProxyFunction, Action aOnCommunicationErrorCallback = null)
    {
      if (aOpenProxyFunction == null)
      {
        throw new ArgumentException("ProxyHelper.Constructor: openProxyFunction must not be null");
      }

      this.openProxyFunction       = aOpenProxyFunction;
      this.onCommunicationErrorCallback = aOnCommunicationErrorCallback;
    }

    public bool CallProxyFunction(Action<TI> proxyAction)
    {
      bool connectionError = false;

      if (proxyAction == null)
      {
        throw new ArgumentException("ProxyHelper.CallProxyFunction: propxyAction must not be null");
      }

      try
      {
        var proxyWithFoundMethod = this.openProxy();
        proxyAction(proxyWithFoundMethod);
        this.closeProxy();
        return true;
      }
      catch (ActionNotSupportedException)
      {
      }
      catch (Exception)
      {
        // ActionNotSupportedException is swallowed above, so the method returns true for it. Every
        // other exception lands here, including a failing Close and the type check in openProxy.
        connectionError = true;
      }
      finally
      {
        // The proxy is dropped; a proxy that was not closed is aborted first.
        this.finallyProxy();
      }

      if (connectionError)
      {
        if (this.onCommunicationErrorCallback != null)
        {
          this.onCommunicationErrorCallback();
        }

        return false;
      }
      return true;
    }

    private TI openProxy()
    {
      if (this.proxy == null)
      {
        this.proxy = this.openProxyFunction();
        // A proxy the factory hands back already opened is used as it is. A null proxy reaches the
        // cast below and throws there.
        if (this.proxy != null && this.proxy.State == CommunicationState.Created)
        {
          this.proxy.Open();
        }
      }

      var castedProxy = this.proxy as TI;
      if ( castedProxy == null)
      {
        throw new Exception("proxy is not of type TI");
      }
      return castedProxy;
    }

    private void closeProxy()
    {
      if (this.proxy == null)
      {
        return;
      }

      try
      {
        this.proxy.Close();
      }
      finally
      {
        this.finallyProxy();
      }
    }

    private void finallyProxy()
    {
      // Only a Closed proxy is left alone; Created, Opened and Faulted proxies are aborted.
      if (this.proxy != null && this.proxy.State != CommunicationState.Closed)
      {
        this.proxy.Abort();
      }

      // Clearing the field makes the next openProxy call the factory again.
      this.proxy = null;
    }
  }
}
