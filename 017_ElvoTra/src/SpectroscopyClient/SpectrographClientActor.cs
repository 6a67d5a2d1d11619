/*
 * An Akka actor that opens WCF proxies to a spectrograph service and serves requests against them:
 * reference-counted locks on two interfaces, and functions run against the info and calibration
 * proxies, each result told back to the sender. PreStart resolves the endpoints from a fixed
 * address and picks one of two behaviours; if any proxy fails, every message is answered with
 * ProxiesNotOpenException. The lock counts in InterfacesLocks are kept through
 * SpectroscopyClientHelper. After a CommunicationException, PreRestart re-sends the held locks and
 * the failed message so the new instance can rebuild them. PostStop closes the proxies and
 * releases any interface still held.
 */
using System;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.InstrumentationService.Contracts;
using System.ServiceModel;
using Akka.Actor;
using System.Collections.Generic;

namespace ElvoTra.SpectroscopyClient
{
    public class SpectrographClientActor : ReceiveActor, IQueryInterfaceUsage
    {
        private readonly string SpectrographServiceMEXAddress;
        private readonly Guid ClientID;
        /// <summary>
        /// Lock count per interface type. Only the two types added in the constructor are counted;
        /// the helpers answer 0 for any other type.
        /// </summary>
        private readonly Dictionary<Type, int> InterfacesLocks;

        private IInterfaceManagement InterfaceManagement;
        private ISpectrographInfo SpectrographInfo;
        private ISpectrographCalibration SpectrographCalibration;

        /// <summary>
        /// Factory for the Props Akka needs to create this actor with its address and client id.
        /// </summary>
        public static Props GetProps(string aSpectrographMexAddress, Guid aClientId) 
        { 
            return Props.Create(() => new SpectrographClientActor(aSpectrographMexAddress, aClientId)); 
        }

        public SpectrographClientActor(string aSpectrographMexAddress, Guid aClientId)
        {
            SpectrographServiceMEXAddress = aSpectrographMexAddress;
            ClientID = aClientId;
            InterfacesLocks = new Dictionary<Type, int>();
            InterfacesLocks[typeof(ISpectrographCalibration)] = 0;
            InterfacesLocks[typeof(IMoveSpectrograph)] = 0;
        }

        #region Actor Live Cycle

        protected override void PreStart()
        {
            try
            {
                IEndpointResolver endpointResolver = new FixedAddressEndpointResolver(SpectrographServiceMEXAddress);

                // InterfaceManagement
                var serviceStuff = endpointResolver.ResolveEndpoint<IInterfaceManagement>();
                serviceStuff.Binding.ReceiveTimeout = TimeSpan.MaxValue;  // "Long lasting operations may fail because binding's receive timeout elapsed before operation has completed".
                // Receives this actor, which implements IQueryInterfaceUsage.
                InterfaceManagement = new MutuallyExclusiveInterfacesManagement_ClientProxy(this, serviceStuff.Binding, serviceStuff.Address);

                // ISpectrographInfo
                var serviceStuff2 = endpointResolver.ResolveEndpoint<ISpectrographInfo>();
                SpectrographInfo = new SpectrographInfo_WCFProxy(serviceStuff2.Address.ToString());

                // ISpectrographCalibration
                var serviceStuff3 = endpointResolver.ResolveEndpoint<ISpectrographCalibration>();
                SpectrographCalibration = new SpectrographCalibration_WCFProxy(serviceStuff3.Address.ToString(), ClientID);

                // Reached only after all three proxies were built.
                Become(EndpointProxiesOpened);
            }
            catch (Exception)
            {
                // Any failure while resolving or building a proxy lands here, including one after
                // some proxies were already assigned; those remain set and are closed in PostStop.
                Become(EndpointProxiesFailed);
            }

            base.PreStart();
        }

        protected override void PreRestart(Exception reason, object message)
        {
            // EndpointNotFoundException derives from CommunicationException, so it must be matched
            // first. It is reported to the sender, while other communication errors replay locks
            // and the failed message, and any other reason drops the message.
            switch (reason)
            {
                case EndpointNotFoundException se:
                    Context.Sender.Tell(se);
                    break;
                case CommunicationException _:
                    SpectroscopyClientHelper.ResendInterfaceLocksAndLastMessage(InterfacesLocks, GetLockMessageForInterfaceType, Self, message, Context.Sender);
                    break;
                default:
                    break;
            }

            // Akka.NET's default PreRestart stops children and calls PostStop, so the old instance
            // releases its server reservations; the replayed Lock messages let the fresh instance,
            // whose counts start at 0, reserve them again.
            base.PreRestart(reason, null);
        }

        protected override void PostStop()
        {
            // Each proxy is closed and is aborted if Close throws, so one failing proxy does not
            // keep the others from shutting down.
            try { (SpectrographInfo as ICommunicationObject)?.Close(); }
            catch { (SpectrographInfo as ICommunicationObject)?.Abort(); }
            try { (SpectrographCalibration as ICommunicationObject)?.Close(); }
            catch { (SpectrographCalibration as ICommunicationObject)?.Abort(); }            
            try
            {
                // Held interfaces are released on the server before the management proxy closes;
                // if a release throws, that proxy is aborted instead.
                SpectroscopyClientHelper.ReleaseAllInterfaces(InterfacesLocks, InterfaceManagement, ClientID);
                (InterfaceManagement as ICommunicationObject)?.Close();
            }
            catch { (InterfaceManagement as ICommunicationObject)?.Abort(); }

            base.PostStop();
        }

        private void EndpointProxiesOpened()
        {
            // Handlers are registered per interface type because the generic handlers need the
            // concrete type argument.
            Receive<Lock<ISpectrographCalibration>>(LockInterface);
            Receive<Lock<IMoveSpectrograph>>(LockInterface);

            Receive<Unlock<ISpectrographCalibration>>(UnlockInterface);
            Receive<Unlock<IMoveSpectrograph>>(UnlockInterface);

            // The function's return value is told back as is, without being awaited here.
            Receive<PerformAsyncClientFunction<ISpectrographInfo>>(ExecuteISpectrographInfoFunc);
            Receive<PerformAsyncClientFunction<ISpectrographCalibration>>(ExecuteISpectrographCalibrationFunc);
        }

        private void EndpointProxiesFailed()
        {
            // Every message gets this reply, so callers learn the actor cannot serve them.
            ReceiveAny((_) => Sender.Tell(new ProxiesNotOpenException("Not all proxies opened.")));
        }

        #endregion

        #region Lock Interfaces

        private void LockInterface<InterfaceType>(Lock<InterfaceType> lockMsg) where InterfaceType : class
        {
            // Replies with the new lock count; 0 means the reservation was refused or the type is
            // not tracked.
            var lockResult = SpectroscopyClientHelper.LockInterfaceWithLockDict(lockMsg, ClientID, InterfacesLocks, InterfaceManagement);
            Sender.Tell(lockResult);
        }

        private void UnlockInterface<InterfaceType>(Unlock<InterfaceType> unlockMsg) where InterfaceType : class
        {
            var unlockResult = SpectroscopyClientHelper.UnlockInterfaceWithLockDict(unlockMsg, ClientID, InterfacesLocks, InterfaceManagement);
            Sender.Tell(unlockResult);
        }

        #endregion

        #region Execute Get Functions

        /// <summary>
        /// Only FaultException is caught and sent back as the reply. Other exceptions escape to
        /// supervision, where a non-fault CommunicationException leads to the replay in PreRestart.
        /// </summary>
        private void ExecuteISpectrographInfoFunc(PerformAsyncClientFunction<ISpectrographInfo> aClientFunc)
        {
            try
            {
                var result = aClientFunc.AsyncFuncToPerform(SpectrographInfo);
                Sender.Tell(result);
            }
            catch (FaultException fe)
            {
                // Just forward.
                Sender.Tell(fe);
            }
        }

        private void ExecuteISpectrographCalibrationFunc(PerformAsyncClientFunction<ISpectrographCalibration> aClientFunc)
        {
            try
            {
                var result = aClientFunc.AsyncFuncToPerform(SpectrographCalibration);
                Sender.Tell(result);
            }
            catch (FaultException fe)
            {
                // Just forward.
                Sender.Tell(fe);
            }
        }

        #endregion

        private object GetLockMessageForInterfaceType(Type aInterfaceType)
        {
            // Only ISpectrographCalibration and IMoveSpectrograph produce a lock message to re-send
            // after a restart. Other types return null.
            if (aInterfaceType.Name == "ISpectrographCalibration")
                return new Lock<ISpectrographCalibration>();
            if (aInterfaceType.Name == "IMoveSpectrograph")
                return new Lock<IMoveSpectrograph>();

            return null;
        }
        
        #region IQueryInterfaceUsage
        void IQueryInterfaceUsage.PingOfLife(string ContractName, string ContractNamespace)
        {
            // No Log, as log wuold happen for every ping.
        }
        #endregion
    }
}
