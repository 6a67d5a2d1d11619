/*
 * Client-side inspector that adds the client's reservation id as a message header to every
 * outgoing request. The service-side authorization inspector looks the header up by the same
 * static name and namespace. It rejects a request when the header is missing or empty, or when
 * that id has no access to the endpoint.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace ElvoTra.InstrumentationService.Contracts
{
    public class InjectClientIdToEndpointMessage : IClientMessageInspector
    {
        /// <summary>
        /// Both the sending inspector and the service-side check read these values, so the two
        /// sides must agree on them for requests to be accepted.
        /// </summary>
        public static string MessageHeaderName = "CallingClientLockId";

        public static string MessageHeaderNamespace = "ElvoTra.InstrumentationService.Contracts";

        private readonly Guid ClientId;

        public InjectClientIdToEndpointMessage(Guid IdToInject)
        {
            ClientId = IdToInject;
        }
        /// <summary>
        /// Needed for the interface IClientMessageInspector
        /// </summary>
        /// <param name="reply"></param>
        /// <param name="correlationState"></param>
        [ExcludeFromCodeCoverage]
        #region IClientMessageInspector Members

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            var HeaderClientId = MessageHeader.CreateHeader(
                InjectClientIdToEndpointMessage.MessageHeaderName,
                InjectClientIdToEndpointMessage.MessageHeaderNamespace,
                ClientId
                );
            request.Headers.Add(HeaderClientId);
            // Returning null passes no correlation state to AfterReceiveReply, which ignores
            // replies.
            return null;
        }

        #endregion

    }
}
