/*
 * An Akka actor that owns the WCF proxies for one CCD camera service, reached through a metadata
 * address. PreStart resolves every endpoint and creates the proxies, then switches to a behaviour
 * that serves lock, unlock and function messages, or to one that answers every message with
 * ProxiesNotOpenException. Callers send a function for a contract, the actor runs it against the
 * matching proxy and replies with the result or a FaultException. Lock state for the three
 * lockable contracts is kept in a dictionary. After a communication failure the restart replays
 * those locks and the failed message, and stopping closes the proxies and releases the interfaces.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using Akka.Actor;
using ElvoTra.Base.WCF;
using ElvoTra.CCDService.Contracts;
using ElvoTra.InstrumentationService.Contracts;
using CameraFeatures = ElvoTra.CCDService.Contracts.CameraFeatures;
using FaultException = System.ServiceModel.FaultException;

namespace ElvoTra.SpectroscopyClient
{
    public class CCDClientActor : ReceiveActor, IQueryInterfaceUsage
    {
        /// <summary>
        /// Used only by PreStart to resolve every endpoint from this one address.
        /// </summary>
        private readonly string CCDCameraServiceMEXAddress;
        private readonly Guid ClientID;

        /// <summary>
        /// Holds the three lockable contracts, each starting at 0. SpectroscopyClientHelper updates
        /// the values when locking and unlocking, and they are read again on restart and on stop.
        /// </summary>
        private readonly Dictionary<Type, int> InterfacesLocks;

        /// <summary>
        /// This proxy receives the actor itself, so the service's IQueryInterfaceUsage calls land
        /// in this class.
        /// </summary>
        private IInterfaceManagement InterfaceManagement;
        private ICameraInformation CameraInformation;
        private ICameraSettings CameraSettings;
        private IAcquisitionControl AcquisitionControl;
        private IAcquisitionSettings AcquisitionSettings;
        private ISpectralCCDDataProvider<ushort> DataProvider;

        public static Props GetProps(string aCCDCameraMexAddress, Guid aClientId)
        {
            // Props.Create passes the address and client id to the constructor whenever Akka
            // creates or recreates the actor.
            return Props.Create<CCDClientActor>(aCCDCameraMexAddress, aClientId);
        }

        public CCDClientActor(string aCCDCameraMexAddress, Guid aClientId)
        {
            CCDCameraServiceMEXAddress = aCCDCameraMexAddress;
            ClientID = aClientId;

            InterfacesLocks = new Dictionary<Type, int>
            {
                [typeof(IAcquisitionControl)] = 0,
                [typeof(IAcquisitionSettings)] = 0,
                [typeof(ICameraSettings)] = 0
            };
        }

        // EndpointProxiesOpened and EndpointProxiesFailed are the Behavior states which are set in PreStart()
        private void EndpointProxiesOpened()
        {
            // Each closed generic message type needs its own registration, because a handler
            // matches only the exact type. The generic LockInterface and UnlockInterface are
            // inferred for each contract.
            Receive<Lock<IAcquisitionSettings>>(LockInterface);
            Receive<Lock<IAcquisitionControl>>(LockInterface);
            Receive<Lock<ICameraSettings>>(LockInterface);

            Receive<Unlock<IAcquisitionSettings>>(UnlockInterface);
            Receive<Unlock<IAcquisitionControl>>(UnlockInterface);
            Receive<Unlock<ICameraSettings>>(UnlockInterface);

            // Every PerformClientFunction type is routed to the proxy of its contract.
            // ICameraInformation and the data provider have no lock messages, so their functions
            // run without a lock entry.
            Receive<PerformClientFunction<IAcquisitionControl>>(ExecuteIAcquisitionControlFunc);
            Receive<PerformClientFunction<IAcquisitionSettings>>(ExecuteIAcquisitionSettingsFunc);
            Receive<PerformClientFunction<ICameraSettings>>(ExecuteICameraSettingsFunc);
            Receive<PerformClientFunction<ISpectralCCDDataProvider<ushort>>>(ExecuteDataProviderFunc);
            Receive<PerformClientFunction<ICameraInformation>>(ExecuteCameraInformationFunc);
        }

        private void EndpointProxiesFailed()
        {
            // Every message, whatever its type, is answered with the exception so that no caller
            // waits without a reply.
            ReceiveAny(_ => { Sender.Tell(new ProxiesNotOpenException("Not all proxies opened.")); });
        }

        /// <summary>
        /// If any resolution or proxy creation throws, the actor enters the failure behaviour.
        /// Proxies created before the failure stay assigned and are closed in PostStop.
        /// </summary>
        protected override void PreStart()
        {
            try
            {
                IEndpointResolver resolver = new FixedAddressEndpointResolver(CCDCameraServiceMEXAddress);

                var InterfaceManagementEndpoint = resolver.ResolveEndpoint<IInterfaceManagement>();
                // The binding's receive timeout is set to its maximum, so waiting to receive on
                // the interface-management channel never times out.
                InterfaceManagementEndpoint.Binding.ReceiveTimeout = TimeSpan.MaxValue;
                InterfaceManagement = new MutuallyExclusiveInterfacesManagement_ClientProxy(this, InterfaceManagementEndpoint.Binding, InterfaceManagementEndpoint.Address);

                var ClientInformationEndpoint = resolver.ResolveEndpoint<ICameraInformation>();
                CameraInformation = new CameraInformationClient(ClientInformationEndpoint.Binding, ClientInformationEndpoint.Address);

                var AcquisitionControlEndpoint = resolver.ResolveEndpoint<IAcquisitionControl>();
                // The client id is passed to the three proxies whose interfaces are locked per
                // client.
                AcquisitionControl = new AcquisitionControlClient(AcquisitionControlEndpoint.Binding, AcquisitionControlEndpoint.Address, ClientID);

                var AcquisitionSettingsEndpoint = resolver.ResolveEndpoint<IAcquisitionSettings>();
                // This contract gets a binding with streaming support added, since its settings
                // travel as a stream.
                AcquisitionSettings = new AcquisitionSettingsClient(AcquisitionSettingsEndpoint.Binding.WithStreamingSupport(), AcquisitionSettingsEndpoint.Address, ClientID);

                var ClientSettingsEndpoint = resolver.ResolveEndpoint<ICameraSettings>();
                CameraSettings = new CameraSettingsClient(ClientSettingsEndpoint.Binding, ClientSettingsEndpoint.Address, ClientID);

                var DataProviderEndpoint = resolver.ResolveEndpoint<ISpectralCCDDataProvider<ushort>>();
                DataProvider = new SpectralCCDDataProviderClient(DataProviderEndpoint.Binding, DataProviderEndpoint.Address);

                Become(EndpointProxiesOpened);
            }
            catch
            {
                Become(EndpointProxiesFailed);
            }
            base.PreStart();
        }

        /// <summary>
        /// EndpointNotFoundException is checked first because in WCF it derives from
        /// CommunicationException. For that case the failure goes back to the sender. Other
        /// communication failures make the helper send the held locks and the failed message to
        /// Self, so the new instance re-locks and retries them. The base call, given no message,
        /// stops the children and runs PostStop.
        /// </summary>
        protected override void PreRestart(Exception reason, object message)
        {
            switch (reason)
            {
                case EndpointNotFoundException _:
                    Context.Sender.Tell(reason);
                    break;
                case System.ServiceModel.CommunicationException _:
                    SpectroscopyClientHelper.ResendInterfaceLocksAndLastMessage(InterfacesLocks, GetLockMessageForInterfaceType, Self, message, Context.Sender);
                    break;
            }

            base.PreRestart(reason, null);
        }

        /// <summary>
        /// Maps a lockable contract to the Lock message the restart replays. Any other type yields
        /// null.
        /// </summary>
        private object GetLockMessageForInterfaceType(Type aInterfaceType)
        {
            switch (aInterfaceType.Name)
            {
                case nameof(IAcquisitionControl):
                    return new Lock<IAcquisitionControl>();

                case nameof(IAcquisitionSettings):
                    return new Lock<IAcquisitionSettings>();

                case nameof(ICameraSettings):
                    return new Lock<ICameraSettings>();
            }
            return null;
        }

        /// <summary>
        /// Each proxy is closed, and aborted if Close throws. The null-conditional covers proxies
        /// that PreStart never created.
        /// </summary>
        protected override void PostStop()
        {
            try { (AcquisitionControl as ICommunicationObject)?.Close(); }
            catch { (AcquisitionControl as ICommunicationObject)?.Abort(); }

            try { (AcquisitionSettings as ICommunicationObject)?.Close(); }
            catch { (AcquisitionSettings as ICommunicationObject)?.Abort(); }

            try { (CameraSettings as ICommunicationObject)?.Close(); }
            catch { (CameraSettings as ICommunicationObject)?.Abort(); }

            try { (DataProvider as ICommunicationObject)?.Close(); }
            catch { (DataProvider as ICommunicationObject)?.Abort(); }

            try { (CameraInformation as ICommunicationObject)?.Close(); }
            catch { (CameraInformation as ICommunicationObject)?.Abort(); }

            // Interfaces are released before the management proxy closes, so the releases go over
            // a channel that is still open.
            try
            {
                SpectroscopyClientHelper.ReleaseAllInterfaces(InterfacesLocks, InterfaceManagement, ClientID);
                (InterfaceManagement as ICommunicationObject)?.Close();
            }
            catch { (InterfaceManagement as ICommunicationObject)?.Abort(); }
            base.PostStop();
        }

        /// <summary>
        /// Replies with the handle that the helper returns after updating the lock dictionary
        /// through the management proxy.
        /// </summary>
        private void LockInterface<InterfaceType>(Lock<InterfaceType> lockMsg) where InterfaceType : class
        {
            int handle = SpectroscopyClientHelper.LockInterfaceWithLockDict(lockMsg, ClientID, InterfacesLocks, InterfaceManagement);
            Sender.Tell(handle);
        }

        private void UnlockInterface<InterfaceType>(Unlock<InterfaceType> unlockMsg) where InterfaceType : class
        {
            int handle = SpectroscopyClientHelper.UnlockInterfaceWithLockDict(unlockMsg, ClientID, InterfacesLocks, InterfaceManagement);
            Sender.Tell(handle);
        }

        /// <summary>
        /// Runs the caller's function against the proxy on the actor's thread and replies with its
        /// result. A FaultException is sent back as the reply instead. Any other exception goes to
        /// the supervisor, which is how a CommunicationException reaches PreRestart when the
        /// supervisor restarts the actor.
        /// </summary>
        private void ExecuteIAcquisitionControlFunc(PerformClientFunction<IAcquisitionControl> aClientFunc)
        {
            try
            {
                var OperationResult = aClientFunc.FunctionToPerform(AcquisitionControl);
                Sender.Tell(OperationResult);
            }
            catch (FaultException ex)
            {
                Sender.Tell(ex);
            }
        }

        private void ExecuteIAcquisitionSettingsFunc(PerformClientFunction<IAcquisitionSettings> aClientFunc)
        {
            try
            {
                var OperationResult = aClientFunc.FunctionToPerform(AcquisitionSettings);
                Sender.Tell(OperationResult);
            }
            catch (FaultException ex)
            {
                Sender.Tell(ex);
            }
        }

        /// <summary>
        /// Same pattern, against the camera settings proxy.
        /// </summary>
        private void ExecuteICameraSettingsFunc(PerformClientFunction<ICameraSettings> aClientFunc)
        {
            try
            {
                var OperationResult = aClientFunc.FunctionToPerform(CameraSettings);
                Sender.Tell(OperationResult);
            }
            catch (FaultException ex)
            {
                Sender.Tell(ex);
            }
        }

        /// <summary>
        /// Same pattern, against the ushort spectral data provider proxy.
        /// </summary>
        private void ExecuteDataProviderFunc(PerformClientFunction<ISpectralCCDDataProvider<ushort>> aClientFunc)
        {
            try
            {
                var OperationResult = aClientFunc.FunctionToPerform(DataProvider);
                Sender.Tell(OperationResult);
            }
            catch (FaultException ex)
            {
                Sender.Tell(ex);
            }
        }

        /// <summary>
        /// Same pattern, against the camera information proxy.
        /// </summary>
        private void ExecuteCameraInformationFunc(PerformClientFunction<ICameraInformation> aClientFunc)
        {
            try
            {
                var OperationResult = aClientFunc.FunctionToPerform(CameraInformation);
                Sender.Tell(OperationResult);
            }
            catch (FaultException ex)
            {
                Sender.Tell(ex);
            }
        }

        void IQueryInterfaceUsage.PingOfLife(string ContractName, string ContractNamespace)
        {
            // this client running, do not answer, otherwise proxy may delete itself
            return;
        }
    }
}
