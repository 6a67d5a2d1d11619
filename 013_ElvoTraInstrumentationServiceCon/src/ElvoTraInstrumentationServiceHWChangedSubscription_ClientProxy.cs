/*
 * Duplex WCF client for hardware-change subscriptions. The constructor wraps the callback object
 * in an InstanceContext so the service can call IHardwareServicesChanged on it over the same
 * channel. Subscribe and Unsubscribe forward the operation name unchanged.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;

namespace ElvoTra.InstrumentationService.Contracts
{
    [ExcludeFromCodeCoverage]
    public class ElvoTraInstrumentationServiceHWChangedSubscription_ClientProxy : DuplexClientBase<IWITInstrSvcHWChangedSubscriptionService>, IWITInstrSvcHWChangedSubscriptionService
    {

        /// <summary>
        /// This is the only constructor, so a callback instance, binding and address must all be
        /// available before the proxy is created.
        /// </summary>
        public ElvoTraInstrumentationServiceHWChangedSubscription_ClientProxy(IHardwareServicesChanged CallbackInstance, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
            base(new InstanceContext(CallbackInstance), binding, remoteAddress)
        {
        }

        #region IWITInstrSvcHWChangedSubscription Members

        public void Subscribe(string eventOperation)
        {
            base.Channel.Subscribe(eventOperation);
        }

        public void Unsubscribe(string eventOperation)
        {
            base.Channel.Unsubscribe(eventOperation);
        }

        #endregion
    }
}
