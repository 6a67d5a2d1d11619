/*
 * WCF client for the service control contract, where each synchronous member forwards to the
 * ClientBase channel. The Async variants wrap the matching synchronous call in Task.Run. They
 * therefore hold a thread-pool thread for the whole blocking call and report exceptions through
 * the returned task instead of throwing them at the call site.
 */
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.Threading.Tasks;

namespace ElvoTra.InstrumentationService.Contracts
{
    [ExcludeFromCodeCoverage]
    public class ElvoTraInstrumentationServiceControl_ClientProxy : ClientBase<IWITInstrSvcControl>, IWITInstrSvcControl
    {
        public ElvoTraInstrumentationServiceControl_ClientProxy() { }

        public ElvoTraInstrumentationServiceControl_ClientProxy(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public ElvoTraInstrumentationServiceControl_ClientProxy(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }


        #region IWITInstrSvcControl Members

        public void DoCustomControlCommand(WITInstrSvcControlCode SvcControlCode)
        {
            Channel.DoCustomControlCommand(SvcControlCode);

        }

        /// <summary>
        /// The task completes once the service call returns. Awaiting it rethrows any communication
        /// or fault exception raised by DoCustomControlCommand.
        /// </summary>
        public Task DoCustomControlCommandAsync(WITInstrSvcControlCode SvcControlCode)
        {
            return Task.Run(() =>
            {
                DoCustomControlCommand(SvcControlCode);
            });
        }

        public void UpdateHardwareExtensions()
        {
            Channel.UpdateHardwareExtensions();
        }

        public Task UpdateHardwareExtensionsAsync()
        {
            return Task.Run(() =>
            {
                UpdateHardwareExtensions();
            });
        }

        public void ReleaseHardwareExtensions()
        {
            Channel.ReleaseHardwareExtensions();
        }

        public Task ReleaseHardwareExtensionsAsync()
        {
            return Task.Run(() =>
            {
                ReleaseHardwareExtensions();
            });
        }

        public void UpdateHardwareInstances()
        {
            Channel.UpdateHardwareInstances();
        }

        public Task UpdateHardwareInstancesAsync()
        {
            return Task.Run(() =>
            {
                UpdateHardwareInstances();
            });
        }

        /// <summary>
        /// Only this query has no Task-returning counterpart in the proxy.
        /// </summary>
        public HardwareExtensionsLoadingState GetHardwareExtensionsLoadingState()
        {
            return Channel.GetHardwareExtensionsLoadingState();
        }
        #endregion
    }
}
