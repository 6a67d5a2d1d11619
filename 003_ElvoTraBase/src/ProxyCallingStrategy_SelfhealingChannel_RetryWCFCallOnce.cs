namespace ElvoTra.Base
{
  using System;
  using System.ServiceModel;
  using System.ServiceModel.Channels;
  using System.ServiceModel.Security;
  using System.Threading.Tasks;

  using ElvoTra.PInvoke.PerformanceCounting;
  using ElvoTra.PInvoke.Threading;

  /// <summary>
  /// Keeps one shared channel per factory and endpoint, replaces it when it stops being Opened, and
  /// retries a failed call at most once.
  /// </summary>
  public class ProxyCallingStrategy_SelfhealingChannel_RetryWCFCallOnce<TChannel>
  where TChannel : class
  {
    private readonly IChannelFactory<TChannel> CommunicationChannelFactory;
    private readonly EndpointAddress           CommunicationEndpoint;
    /// <summary>
    /// Guards CommunicationChannel; every read-and-replace of the channel happens under this lock
    /// so two callers never abort and recreate it at the same time.
    /// </summary>
    private readonly object                    communicationChannelLockObject = new object();
     
    private TChannel CommunicationChannel;
    /// <summary>
    /// Holds the last open or communication failure, and is reset to null once a channel is
    /// confirmed Opened.
    /// </summary>
    public Exception LastException;

    public ProxyCallingStrategy_SelfhealingChannel_RetryWCFCallOnce(IChannelFactory<TChannel> channelFactory, EndpointAddress remoteAddress)
    {
      this.CommunicationChannel = null;
      this.CommunicationChannelFactory = channelFactory;
      this.CommunicationEndpoint = remoteAddress;
    }

    /// <summary>https://msdn.microsoft.com/en-us/library/aa355056.aspx Verify that the channel is opened. If not, the active channel will
    /// be aborted and a new channel is created and opened.</summary>
    /// <returns>True if the channel is working. False otherwise.</returns>
    /// <remarks>Should be always eclosed in a lock(lockObject). The underlying ICommunicationObject methods create a lock()
    /// internally which is not thread safe...</remarks>
    internal bool VerifyOpenedChannel()
    {
      lock (this.communicationChannelLockObject)
      {
        // A null channel means none has been created yet or the last one was dropped; a failed
        // Open leaves it null again so the next call starts over.
        if (this.CommunicationChannel == null)
        {
          this.CommunicationChannel = this.CommunicationChannelFactory.CreateChannel(this.CommunicationEndpoint);
          try
          {
            ((ICommunicationObject)this.CommunicationChannel).Open();
            this.LastException = null;
            return true;
          }
          catch (Exception ex)
          {
            Logger.Instance.Log($"ProxyCallingStrategy_SelfhealingChannel_RetryWCFCallOnce.VerifyOpenedChannel: CreateChannel for {this.CommunicationChannelFactory.GetType().Name} failed: {ex}. No working communication channel", LogLevel.Debug);
            this.CommunicationChannel = null;
            this.LastException        = ex;
            return false;
          }
        }

        // Any state other than Opened (Created, Opening, Faulted, Closing, Closed) counts as
        // unusable here.
        CommunicationState communicationState = ((ICommunicationObject)this.CommunicationChannel).State;

        if (communicationState == CommunicationState.Opened)
        {
          this.LastException = null;
          return true;
        }
        
        Logger.Instance.Log($"ProxyCallingStrategy_SelfhealingChannel_RetryWCFCallOnce.VerifyOpenedChannel: Channel State for {this.CommunicationChannelFactory.GetType().Name} is {communicationState}. Abort()-ing channel", LogLevel.Debug);
        ((ICommunicationObject)this.CommunicationChannel).Abort();
        this.CommunicationChannel = null;
        // The recursion goes at most one level deep, because the channel is null by now and the
        // null branch always returns.
        return this.VerifyOpenedChannel();
      }
    }


    /// <summary>
    /// Calls the proxy function in a blocking manner with a timeout value specified by the binding used for creating it.
    /// https://msdn.microsoft.com/en-us/library/aa355056.aspx
    /// https://msdn.microsoft.com/de-de/library/ms734691.aspx
    /// </summary>
    /// <param name="proxyAction">The code which should be called using the channel of this proxy helper</param>
    /// <returns>
    /// True if the call was successful, false otherwise
    /// </returns>
    /// <exception cref="System.ServiceModel.FaultException">The server code executed and raised a fault
    /// exception. The client error handling logic should be placed in a catch 
    /// block for this exception based on actual faults defined in the contract.
    /// </exception>
    public bool CallProxyFunction(Action<TChannel> proxyAction)
    {
      TChannel channel = null;

      lock (this.communicationChannelLockObject)
      {
        if (!this.VerifyOpenedChannel())
        {
          return false;
        }
        // The channel is copied so the call runs outside the lock; other threads may swap
        // CommunicationChannel while it runs.
        channel = this.CommunicationChannel;
      }

      bool wasCallSuccessful = false;
      // Counts attempts; with the loop condition i < 2 there is one call plus at most one retry.
      int i = 0;
      do
      {
        long started = 0;
        uint threadId = 0;
        try
        {
          i            += 1;
          started       = SystemPerformanceCounter.QueryPerformanceCounter();
          threadId      = SystemThreadInformation.GetCurrentThreadId();

          if (channel == null)
          {
            throw new Exception("channel == null");
          }

          proxyAction(channel);
          wasCallSuccessful = true;
        }
        catch (MessageSecurityException ex)
        {
          // Caller must retry here... Interval will be defined by NetTcpBinding > Security > Message > NegotiationTimeout
          Logger.Instance.Log($"ProxyCallingStrategy_SelfhealingChannel_RetryWCFCallOnce.CallProxyFunction: {this.CommunicationChannelFactory.GetType().Name} {proxyAction.Method.Name}: {ex}. Aborting Channel and create new", LogLevel.Debug);
          // A security negotiation failure leaves the channel unusable, so it is aborted and
          // rebuilt before the second attempt.
          lock (this.communicationChannelLockObject)
          {
            // may the channel was changed since last call:
            if (object.ReferenceEquals(channel, this.CommunicationChannel))
            {
              if (this.CommunicationChannel == null)
              {
                throw new Exception("CommunicationChannel == null");
              }
              ((ICommunicationObject)this.CommunicationChannel).Abort();
              this.CommunicationChannel = null;
              // The result is ignored; if reopening fails, channel becomes null and the next
              // attempt throws, which the general catch passes on to the caller.
              this.VerifyOpenedChannel();
              channel = this.CommunicationChannel;
            }
          }

          continue;
        }
        catch (FaultException ex)
        {
          Logger.Instance.Log($"ProxyCallingStrategy_SelfhealingChannel_RetryWCFCallOnce.CallProxyFunction: {this.CommunicationChannelFactory.GetType().Name} {proxyAction.Method.Name}: {ex}. Propagating Fault exception to caller.", LogLevel.Debug);
          // Faults are errors raised by the service itself and are not retried, so the caller can
          // handle them by contract.
          throw;
        }
        catch (CommunicationException ex)
        {
          this.LastException = ex;
          Logger.Instance.Log($"ProxyCallingStrategy_SelfhealingChannel_RetryWCFCallOnce.CallProxyFunction: {this.CommunicationChannelFactory.GetType().Name} {proxyAction.Method.Name}: {ex}. Checking Channel, and retrying call.", LogLevel.Debug);
          lock (this.communicationChannelLockObject)
          {
            if (!this.VerifyOpenedChannel())
            {
              // With no channel that can be opened, a retry cannot succeed, so the loop stops and
              // false is returned.
              break;
            }
            channel = this.CommunicationChannel;
          }

          continue;
        }
        catch (Exception ex)
        {
          Logger.Instance.Log($"ProxyCallingStrategy_SelfhealingChannel_RetryWCFCallOnce.CallProxyFunction: {this.CommunicationChannelFactory.GetType().Name} started at {started} in Thread {threadId} {proxyAction.Method.Name}, caught {ex}. Propagating exception to caller.", LogLevel.Debug);
          throw;
        }

        // Reached only after a successful call; the catch blocks that retry use continue instead.
        break;
      } while (i < 2);

      // Here both attempts failed or the channel could not be reopened; i tells how many tries
      // were made.
      if (!wasCallSuccessful)
      {
        Logger.Instance.Log($"ProxyCallingStrategy_SelfhealingChannel_RetryWCFCallOnce.CallProxyFunction:   no Success   {this.CommunicationChannelFactory.GetType().Name} {proxyAction.Method.Name}: Try {i}", LogLevel.Debug);
      }
      return wasCallSuccessful;
    }
    /// <summary>
    /// Calls the proxy function in an async wait using the task pattern.
    /// https://msdn.microsoft.com/en-us/library/aa355056.aspx
    /// https://msdn.microsoft.com/de-de/library/ms734691.aspx
    /// </summary>
    /// <param name="action">The code that should be called, using the channel of this proxy helper</param>
    /// <returns>A task with a result of type <typeparamref name="TResult"/></returns>
    /// <exception cref="System.ServiceModel.FaultException">The server code executed and raised a fault
    /// exception. The client error handling logic should be placed in a catch 
    /// block for this exception based on actual faults defined in the contract.
    /// </exception>
    public Task<TResult> CallAsyncProxyFunction<TResult>(Func<TChannel, Task<TResult>> action)
    {
      if (action == null)
      {
        // Argument and channel errors come back as faulted tasks rather than exceptions, so
        // awaiting callers see them in one place.
        return Task.FromException<TResult>(new ArgumentNullException());
      }

      TChannel channel = null;
      lock (this.communicationChannelLockObject)
      {
        if (!this.VerifyOpenedChannel())
        {
          return Task.FromException<TResult>(new ChannelToWCFServiceNotOpenException("", this.LastException));
        }
        channel = this.CommunicationChannel;
      }

      int i = 0;
      do
      {
        // This check runs on every pass, so it also throws (not as a faulted task) when the
        // rebuild after a security failure left no channel.
        if (this.CommunicationChannel == null || channel == null)
        {
          throw new Exception("CommunicationChannel == null");
        }

        Task<TResult> result;
        try
        {
          i += 1;
          // Only exceptions thrown while the task is being started are caught here; failures
          // inside the returned task reach the caller unretried.
          result = action(channel);
        }
        catch (MessageSecurityException)
        {
          // Caller must retry here... Interval will be defined by NetTcpBinding > Security > Message > NegotiationTimeout
          lock (this.communicationChannelLockObject)
          {
            // may the channel was changed since last call:
            if (object.ReferenceEquals(channel, this.CommunicationChannel))
            {
              ((ICommunicationObject)this.CommunicationChannel).Abort();
              this.CommunicationChannel = null;
              this.VerifyOpenedChannel();
              channel = this.CommunicationChannel;
            }
          }

          continue;
        }
        catch (FaultException ex)
        {
          // The fault is wrapped in a task and returned at once, without a retry.
          result = Task.FromException<TResult>(ex);
        }
        catch (CommunicationException ex)
        {
          this.LastException = ex;
          lock (this.communicationChannelLockObject)
          {
            if (!this.VerifyOpenedChannel())
            {
              break;
            }
            channel = this.CommunicationChannel;
          }

          continue;
        }

        return result;
      } while (i < 2);
      // Reached when both attempts failed or the channel could not be reopened.
      return Task.FromException<TResult>(new WCFCallFailedTwiceException());
    }

    /// <summary>
    /// Calls the proxy function in an async wait using the task pattern.
    /// https://msdn.microsoft.com/en-us/library/aa355056.aspx
    /// https://msdn.microsoft.com/de-de/library/ms734691.aspx
    /// </summary>
    /// <param name="action">The code that should be called, using the channel of this proxy helper.</param>
    /// <exception cref="System.ServiceModel.FaultException">The server code executed and raised a fault
    /// exception. The client error handling logic should be placed in a catch 
    /// block for this exception based on actual faults defined in the contract.
    /// </exception>
    public Task CallAsyncProxyFunction(Func<TChannel, Task> action)
    {
      if (action == null)
      {
        return Task.FromException(new ArgumentNullException());
      }

      TChannel channel = null;
      lock (this.communicationChannelLockObject)
      {
        if (!this.VerifyOpenedChannel())
        {
          return Task.FromException(new ChannelToWCFServiceNotOpenException("", this.LastException));
        }
        channel = this.CommunicationChannel;
      }

      int i = 0;
      do
      {
        // Same rules as the generic overload: a missing channel throws directly instead of
        // returning a faulted task.
        if (channel == null || this.CommunicationChannel == null)
        {
          throw new Exception("CommunicationChannel == null or channel == null");
        }

        Task result;
        try
        {
          i += 1;
          result = action(channel);
        }
        catch (MessageSecurityException)
        {
          // Caller must retry here... Interval will be defined by NetTcpBinding > Security > Message > NegotiationTimeout
          lock (this.communicationChannelLockObject)
          {
            // may the channel was changed since last call:
            if (object.ReferenceEquals(channel, this.CommunicationChannel))
            {
              ((ICommunicationObject)this.CommunicationChannel).Abort();
              this.CommunicationChannel = null;
              this.VerifyOpenedChannel();
              channel = this.CommunicationChannel;
            }
          }

          continue;
        }
        catch (FaultException ex)
        {
          result = Task.FromException(ex);
        }
        catch (CommunicationException ex)
        {
          this.LastException = ex;
          lock (this.communicationChannelLockObject)
          {
            if (!this.VerifyOpenedChannel())
            {
              break;
            }
            channel = this.CommunicationChannel;
          }

          continue;
        }

        // Faults and successful starts both return here; only security and communication
        // exceptions lead to another attempt.
        return result;
      } while (i < 2);
      return Task.FromException(new WCFCallFailedTwiceException());
    }

    /// <summary>
    /// Calls a proxy function with a timeout set to the operation timeout.
    /// </summary>
    /// <param name="proxyAction">The code which should be called using the channel of this proxy helper</param>
    /// <param name="aTimeout">Operation Timeout</param>
    /// <returns>
    /// True if the call was successful, false otherwise
    /// </returns>
    /// <exception cref="System.ServiceModel.FaultException">The server code executed and raised a fault
    /// exception. The client error handling logic should be placed in a catch 
    /// block for this exception based on actual faults defined in the contract.
    /// </exception>
    public bool CallProxyFunctionWithTimeout(Action<TChannel> proxyAction, TimeSpan aTimeout)
    {
      // The lock is held across the whole call so no other caller runs on the channel while its
      // OperationTimeout is changed; CallProxyFunction takes the same lock again, which Monitor
      // allows.
      lock (this.communicationChannelLockObject)
      {
        if (proxyAction == null)
        {
          throw new ArgumentNullException();
        }

        if (!this.VerifyOpenedChannel())
        {
          return false;
        }

        TimeSpan      operationTimeout = TimeSpan.Zero;
        IClientChannel channel = this.CommunicationChannel as IClientChannel;
        if (channel == null)
        {
          throw new Exception();
        }
        
        try
        {
          // Saves the previous timeout so the finally block can restore it; aTimeout applies to
          // this call only.
          operationTimeout = channel.OperationTimeout;
          channel.OperationTimeout = aTimeout;
          return this.CallProxyFunction(proxyAction);
        }
        catch (TimeoutException)
        {
          return false;
        }
        finally
        {
          // If CallProxyFunction replaced the channel, the timeout is restored on the old one and
          // the new one keeps the binding default.
          if (!ReferenceEquals(this.CommunicationChannel, null) && channel != null)
          {
            channel.OperationTimeout = operationTimeout;
          }
        }
      }
    }
  }
}
