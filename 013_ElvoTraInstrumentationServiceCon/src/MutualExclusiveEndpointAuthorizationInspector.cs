using System;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using ElvoTra.Base;

namespace ElvoTra.InstrumentationService.Contracts
{
    /// <summary>
    /// This behaviour verifies that a session id is set in the request message (if a endpoint has set the mutual activity behaviour)
    /// it also checks if an interface is locked for all other session ids before accepting requests
    /// </summary>
    class MutualExclusiveEndpointAuthorizationInspector : IDispatchMessageInspector
    {
        readonly IEndpointAccessManager EndpointAccessManager;
        readonly ILogger ServiceLogger;
        public MutualExclusiveEndpointAuthorizationInspector(IEndpointAccessManager aInterfaceManager, ILogger aLogger = null)
        {
            if (aInterfaceManager == null)
                throw new ArgumentNullException("aInterfaceManager must not be null");
            EndpointAccessManager = aInterfaceManager;
            // Falls back to DummyLogger so Log calls never hit a null logger.
            ServiceLogger = aLogger ?? new DummyLogger();
        }
        #region IDispatchMessageInspector Members

        /// <summary>
        /// This method will be called after the request for the endpoint is received but prior to dispatch. 
        /// The method will determine if the request of the endpoint is allowed from the consequent service request at hand, considering mutual locking of the respective interface. 
        /// </summary>
        /// <param name="request"></param>
        /// <param name="channel"></param>
        /// <param name="instanceContext"></param>
        /// <returns></returns>
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // The checks run in a fixed order: header present, id not empty, access allowed.
            // Throwing here rejects the request before any operation runs.
            int i = request.Headers.FindHeader(InjectClientIdToEndpointMessage.MessageHeaderName,
                InjectClientIdToEndpointMessage.MessageHeaderNamespace);
            if (i == -1)
            {
                ServiceLogger.Log("MutualExclusiveEndpointAuthorizationInspector.AfterReceiveRequest: No Client-Id Header in Message. Throwing exception.", LogLevel.Error);
                throw new SecurityException("No Session Id in request");
            }
                
            var sessionguid = request.Headers.GetHeader<Guid>(i);
            // An empty id is refused, just as the client behaviour refuses to send one, so it
            // cannot be used to reach a locked interface.
            if (sessionguid.Equals(Guid.Empty))
            {
                ServiceLogger.Log("MutualExclusiveEndpointAuthorizationInspector.AfterReceiveRequest: Empty Client-Id for interface-managed request. Throwing exception.", LogLevel.Error);
                throw new SecurityException("Session Id must not be empty");
            }         

            // The access manager decides per endpoint of the current operation whether this id may
            // call it. OperationContext.Current is available during message inspection.
            if (EndpointAccessManager.IsAccessToEndpointAllowed(OperationContext.Current, sessionguid) == false)
            {
                ServiceLogger.Log($"MutualExclusiveEndpointAuthorizationInspector.AfterReceiveRequest: Client-Id {sessionguid} has no access to {OperationContext.Current.EndpointDispatcher.ContractName}. Throwing exception.", LogLevel.Error);
                throw new SecurityException("Interface not locked for Access");
            }

            // No correlation state, since BeforeSendReply does nothing.
            return null;
        }

        [ExcludeFromCodeCoverage]
        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }

        #endregion
    }
}
