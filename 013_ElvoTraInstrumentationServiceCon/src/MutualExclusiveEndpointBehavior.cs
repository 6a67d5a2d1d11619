/*
 * Endpoint behaviour that joins the two halves of interface locking. On a client it adds the
 * inspector that writes the reservation id into each request. On a service it adds the
 * authorization inspector that checks that id against the host's IEndpointAccessManager extension.
 * The Guid constructor prepares the client half and rejects an empty id, which the service side
 * would refuse anyway. The logger constructor prepares the service half.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using ElvoTra.Base;

namespace ElvoTra.InstrumentationService.Contracts
{
    public class MutualExclusiveEndpointBehavior : IEndpointBehavior
    {
        readonly InjectClientIdToEndpointMessage clientInspector;
        readonly ILogger HWLogger;
        public MutualExclusiveEndpointBehavior(Guid ClientReservationId)
        {
            if (ClientReservationId.Equals(Guid.Empty))
                throw new ArgumentException("ClientReservationId must not be an empty GUID");
            // added for interface mutual exclusion
            clientInspector = new InjectClientIdToEndpointMessage(ClientReservationId);
        }

        #region IEndpointBehavior Members

        [ExcludeFromCodeCoverage]
        void IEndpointBehavior.ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // added for interface mutual exclusion
            clientRuntime.ClientMessageInspectors.Add(clientInspector);
        }

        /// <summary>
        /// The logger may be null; the authorization inspector then substitutes a DummyLogger.
        /// </summary>
        public MutualExclusiveEndpointBehavior(ILogger aLogger = null)
        {
            HWLogger = aLogger;
        }

        /// <summary>
        /// Adds the authorization inspector which checks the interface status before dispatch
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="endpointDispatcher"></param>
        [ExcludeFromCodeCoverage]
        void IEndpointBehavior.ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            var imanager = endpointDispatcher.ChannelDispatcher.Host.Extensions.Find<IEndpointAccessManager>();
            // A host without an IEndpointAccessManager extension gets no authorization inspector,
            // so requests on this endpoint are dispatched without the reservation check.
            if (imanager == null)
                return;
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new MutualExclusiveEndpointAuthorizationInspector(imanager, HWLogger));
        }

        [ExcludeFromCodeCoverage]
        void IEndpointBehavior.AddBindingParameters(ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
        }
        [ExcludeFromCodeCoverage]
        void IEndpointBehavior.Validate(ServiceEndpoint endpoint)
        {
        }

        #endregion
    }
}
