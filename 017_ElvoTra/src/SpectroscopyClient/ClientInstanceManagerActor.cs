/*
 * An Akka state machine that keeps a dictionary of spectral camera and spectrograph service
 * instances, read from the local instrumentation configuration service, and hands out per-client
 * child actors bound to those instances. It starts in InfosUpToDate. An UpdateClientInstanceInfos
 * request moves it to UpdatingInfos, where it reads the service, retrying every 100 ms while
 * loading is incomplete, until a read succeeds or the maximum-duration timer fires. On the way
 * back to InfosUpToDate, the requesters collected during the update get the known instances, and
 * client-actor requests stashed meanwhile are replayed against the new dictionary. Release
 * requests are served in both states.
 */
using Akka.Actor;
using Akka.Event;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Akka.Serialization;

using ElvoTra.Base.WCF;
using ElvoTra.CCDService.Contracts;
using ElvoTra.InstrumentationService.Contracts;

namespace ElvoTra.SpectroscopyClient
{
    /// <summary>
    /// The unbounded stash holds GetClientActor requests that arrive during an update, so they are
    /// answered from the refreshed dictionary rather than from stale data.
    /// </summary>
    public class ClientInstanceManagerActor : FSM<ClientManagerStates, ClientManagerStateData>, IWithUnboundedStash
    {
        public IStash Stash { get; set; }

        public static Props GetProps()
        {
            return Props.Create<ClientInstanceManagerActor>(Array.Empty<object>());
        }

        /// <summary>
        /// Both state handlers and the transition hook are registered before Initialize, which
        /// enters InfosUpToDate with empty state data.
        /// </summary>
        public ClientInstanceManagerActor()
        {
            When(ClientManagerStates.UpdatingInfos, HandleMessagesWhenUpdatingInfos);
            When(ClientManagerStates.InfosUpToDate, HandleMessagesWhenInfosUpToDate);
            OnTransition(HandleStateTransition);
            StartWith(ClientManagerStates.InfosUpToDate, new ClientManagerStateData());
            Initialize();
        }

        /// <summary>
        /// Used both as the request that starts an update (MaximumUpdateDuration, in seconds) and
        /// as the reply that lists the instances found (KnownInstances).
        /// </summary>
        public class UpdateClientInstanceInfos
        {
            /// <summary>
            /// Seconds, passed straight to the update timer; it stays 0 when either of the other
            /// constructors is used.
            /// </summary>
            public readonly int MaximumUpdateDuration;
            public readonly IImmutableSet<CCDCameraInstanceInfo> KnownInstances;

            public UpdateClientInstanceInfos()
            {
                KnownInstances = ImmutableHashSet<CCDCameraInstanceInfo>.Empty;
            }

            public UpdateClientInstanceInfos(int maximumUpdateDuration_s)
            {
                MaximumUpdateDuration = maximumUpdateDuration_s;
                KnownInstances = Enumerable.Empty<CCDCameraInstanceInfo>().ToImmutableHashSet();
            }

            public UpdateClientInstanceInfos(IEnumerable<CCDCameraInstanceInfo> instanceInfos)
            {
                KnownInstances = instanceInfos.ToImmutableHashSet();
            }
        }

        /// <summary>
        /// Private self-message that triggers one read of the configuration service; it is sent
        /// when an update begins and rescheduled after each incomplete read.
        /// </summary>
        private class GetCCDServiceInstanceInfos
        {
        }

        /// <summary>
        /// Only ServiceInstanceNumber 1 to 3 maps to a service name; any other number gets a reply
        /// holding ActorRefs.Nobody.
        /// </summary>
        public class GetClientActor
        {
            public readonly int ServiceInstanceNumber;
            public readonly ClientActorType ActorType;
            public readonly Guid ClientID;

            public GetClientActor(int SvcInstNr, ClientActorType actorType, Guid aClientId)
            {
                ServiceInstanceNumber = SvcInstNr;
                ActorType = actorType;
                ClientID = aClientId;

            }

            public enum ClientActorType
            {
                CCDClient,
                SpectrographClient
            }
        }

        /// <summary>
        /// Carries the info returned by an earlier GetClientActor; the parameterless form, with
        /// ClientInfo null, is the acknowledgement sent back once the release is done.
        /// </summary>
        public class ReleaseClientActor
        {
            public readonly SpectroscopyClientActorInfo ClientInfo;

            public ReleaseClientActor()
            {
                ClientInfo = null;
            }

            public ReleaseClientActor(SpectroscopyClientActorInfo aClientInfo)
            {
                ClientInfo = aClientInfo;
            }
        }

        /// <summary>
        /// Reply to GetClientActor that copies the request fields and adds the child actor, which
        /// is ActorRefs.Nobody when no matching instance is known.
        /// </summary>
        public sealed class SpectroscopyClientActorInfo : GetClientActor
        {
            public readonly IActorRef ClientActor;

            public SpectroscopyClientActorInfo(GetClientActor request, IActorRef aClientActor) : base(request.ServiceInstanceNumber, request.ActorType, request.ClientID)
            {
                ClientActor = aClientActor;
            }
        }

        /// <summary>
        /// Serves client-actor requests directly from the current dictionary; returning null marks
        /// a message as not handled by this state.
        /// </summary>
        private State<ClientManagerStates, ClientManagerStateData> HandleMessagesWhenInfosUpToDate(Event<ClientManagerStateData> fsmEvent)
        {
            switch (fsmEvent.FsmEvent)
            {
                case UpdateClientInstanceInfos request:

                    // The read is sent as a message rather than done inline, so it is processed
                    // only after the switch to UpdatingInfos, the one state that acts on it.
                    Self.Tell(new GetCCDServiceInstanceInfos(), Self);
                    // A named timer, unlike a state timeout, is not cancelled by the repeated reads
                    // or other messages, so the update ends after its maximum duration.
                    SetTimer("MaximumUpdateDuration", StateTimeout.Instance, TimeSpan.FromSeconds(request.MaximumUpdateDuration));
                    // The sender is recorded so it receives the instance list when the update
                    // ends.
                    return GoTo(ClientManagerStates.UpdatingInfos).Using(fsmEvent.StateData.WithInfoReceiver(Sender));

                case GetCCDServiceInstanceInfos _:
                    // Ignore late answers...
                    return Stay();

                case GetClientActor request:
                    // An ActorType outside the two cases falls to the break and the method returns
                    // null.
                    switch (request.ActorType)
                    {
                        case GetClientActor.ClientActorType.CCDClient:
                            return Stay().Replying(GetCCDClientActorForClientIdAndServiceInstanceNr(request));
                        case GetClientActor.ClientActorType.SpectrographClient:
                            return Stay().Replying(GetSpectrographClientActorForClientIdAndServiceInstanceNr(request));
                    }

                    break;

                case ReleaseClientActor request:
                    // Releasing does not depend on the dictionary, so it is done at once here and
                    // in UpdatingInfos.
                    ReleaseClientActorAndNotifySender(request.ClientInfo, Sender);

                    return Stay();

            }

            return null;
        }

        /// <summary>
        /// While an update runs, further update requests only add receivers, without a second timer
        /// or read, and client-actor requests wait in the stash.
        /// </summary>
        private State<ClientManagerStates, ClientManagerStateData> HandleMessagesWhenUpdatingInfos(Event<ClientManagerStateData> fsmEvent)
        {
            switch (fsmEvent.FsmEvent)
            {
                case UpdateClientInstanceInfos _:
                    // The timer is not restarted, so the MaximumUpdateDuration of a later request
                    // has no effect.
                    return Stay().Using(fsmEvent.StateData.WithInfoReceiver(Sender));

                case GetCCDServiceInstanceInfos _:
                    return ReadDLLInfosFromService(fsmEvent);

                // Raised by the named timer; the update ends with whatever dictionary the last
                // read stored, possibly an empty one.
                case StateTimeout _:
                    return GoTo(ClientManagerStates.InfosUpToDate);


                case GetClientActor _:
                    // Replayed by Stash.UnstashAll in HandleStateTransition once the new data is
                    // in place.
                    Stash.Stash();
                    return Stay();

                case ReleaseClientActor request:
                    ReleaseClientActorAndNotifySender(request.ClientInfo, Sender);

                    return Stay();

            }

            return null;
        }

        /// <summary>
        /// Reads NextStateData, since during the transition StateData still holds the data from
        /// before the change.
        /// </summary>
        private void HandleStateTransition(ClientManagerStates previousState, ClientManagerStates nextState)
        {
            if (previousState == ClientManagerStates.UpdatingInfos && nextState == ClientManagerStates.InfosUpToDate)
            {
                // When a read succeeded before the deadline, the still-running timer would
                // otherwise deliver a StateTimeout later.
                CancelTimer("MaximumUpdateDuration");
                // Each entry becomes one CCDCameraInstanceInfo; the key is the device name, so
                // both string fields come from DeviceName.
                var infos = new UpdateClientInstanceInfos(NextStateData.ServiceInstanceDictionary.Select(kvp =>
                    new CCDCameraInstanceInfo(kvp.Key, kvp.Value.DeviceEnabled, kvp.Value.DeviceName)).ToList());

                NextStateData.NotifyAndClearInfoReceivers(infos);
                // Done after the new state data is set, so replayed GetClientActor requests are
                // handled by the InfosUpToDate handler with the fresh dictionary.
                Stash.UnstashAll();
            }
        }

        /// <summary>
        /// Makes one blocking WCF call on the actor's thread, keeps the device descriptions of the
        /// CCD and spectrograph DLLs, and stores them as the new dictionary; an incomplete load
        /// schedules another try.
        /// </summary>
        private State<ClientManagerStates, ClientManagerStateData> ReadDLLInfosFromService(Event<ClientManagerStateData> fsmEvent)
        {
            var clientBinding = WCFBindingsHelper.GetSimpleClientBinding();
            var configClient = new ElvoTraInstrumentationServiceConfiguration_ClientProxy(clientBinding,
                new System.ServiceModel.EndpointAddress(WCFBindingsHelper.AllowedBindingScheme + "://localhost/ElvoTraInstrumentationService/Configuration"));
            IEnumerable<HardwareSupportDLLInformation> hwInfos;
            // Stays true only if the call returns and reports LoadingState Loaded.
            var readAllDLLSuccessfully = true;

            // Exact, case-sensitive match on the two DLL names; all other hardware DLLs are
            // ignored.
            Func<HardwareSupportDLLInformation, bool> filter = hwinfo =>
                hwinfo.DLLName.Equals("ElvoTra.CCDService", StringComparison.InvariantCulture) ||
                hwinfo.DLLName.Equals("ElvoTra.SpectrographService", StringComparison.InvariantCulture);

            try
            {
                // The cast gives null if the proxy is not disposable, and using accepts null.
                using (configClient as IDisposable)
                {
                    var result = configClient.GetSupportedHWInfos();
                    readAllDLLSuccessfully = result.LoadingState == HardwareExtensionsLoadingState.Loaded;
                    // A null SupportedHWInfos is treated as an empty list; ToList runs the filter
                    // while the proxy is still open.
                    hwInfos = result.SupportedHWInfos?.Where(filter).ToList()
                              ?? Enumerable.Empty<HardwareSupportDLLInformation>();
                }
            }
            // Mono's WCF reports an unreachable service as a SocketException (net.tcp) or, having no
            // named pipes, as an InvalidOperationException.
            catch (Exception e) when (e is System.ServiceModel.CommunicationException || e is System.Net.Sockets.SocketException || e is InvalidOperationException)
            {
                // A failed call counts as an incomplete read with no instances, so the dictionary
                // is emptied for this round.
                readAllDLLSuccessfully = false;
                hwInfos = Enumerable.Empty<HardwareSupportDLLInformation>();
            }

            var instanceDescriptions = hwInfos.SelectMany(dllInfo => dllInfo.SupportedHardwareDeviceInformation);
            // The dictionary is replaced even after a failed or partial read.
            var newStateData = fsmEvent.StateData.WithServiceInstanceDescriptions(CreateServiceInstanceDictionary(instanceDescriptions));

            // The StateName check stops retries once the update has ended.
            if (!readAllDLLSuccessfully && StateName == ClientManagerStates.UpdatingInfos)
            {
                // Retries 100 ms later and keeps doing so until a full load or the timer ends the
                // update.
                Context.System.Scheduler.ScheduleTellOnce(TimeSpan.FromMilliseconds(100), Self, new GetCCDServiceInstanceInfos(), Self);

                return Stay().Using(newStateData);
            }

            return GoTo(ClientManagerStates.InfosUpToDate).Using(newStateData);
        }

        /// <summary>
        /// Keeps only the six known service names with a non-empty metadata address, keyed by
        /// DeviceName; two remaining entries with the same DeviceName make ToDictionary throw
        /// ArgumentException.
        /// </summary>
        private IDictionary<string, DeviceInstanceDescription> CreateServiceInstanceDictionary(IEnumerable<DeviceInstanceDescription> serviceInstances)
        {
            IEnumerable<string> allowedServiceNames = new[]
            {
                "SpectralCamera1", "SpectralCamera2", "SpectralCamera3",
                "Spectrograph1", "Spectrograph2", "Spectrograph3",
            };

            return serviceInstances
                   .Where(instanceInfo => allowedServiceNames.Contains(instanceInfo.DeviceName))
                   .Where(instanceInfo => !string.IsNullOrEmpty(instanceInfo.MetadataAddress))
                   .ToDictionary(info => info.DeviceName);
        }

        /// <summary>
        /// Instance numbers 1 to 3 map to SpectralCamera1 to SpectralCamera3. The child is named
        /// from service and client ID, for example "SpectralCamera2_" plus the Guid, so a repeated
        /// request from one client returns the same child, while each client gets its own.
        /// </summary>
        private SpectroscopyClientActorInfo GetCCDClientActorForClientIdAndServiceInstanceNr(GetClientActor getClientActor)
        {
            IActorRef clientActor = ActorRefs.Nobody;

            string serviceName = string.Empty;

            switch (getClientActor.ServiceInstanceNumber)
            {
                case 1:
                    serviceName = "SpectralCamera1";
                    break;
                case 2:
                    serviceName = "SpectralCamera2";
                    break;
                case 3:
                    serviceName = "SpectralCamera3";
                    break;
            }

            if (!string.IsNullOrEmpty(serviceName) && StateData.ServiceInstanceDictionary.ContainsKey(serviceName))
            {
                var actorName = $"{serviceName}_{getClientActor.ClientID}";
                // Context.Child returns ActorRefs.Nobody when no child has that name, which
                // triggers creation below.
                clientActor = Context.Child(actorName);

                if (clientActor == ActorRefs.Nobody)
                {
                    var clientActorProps =
                        CCDClientActor.GetProps(StateData.ServiceInstanceDictionary[serviceName].MetadataAddress, getClientActor.ClientID);
                    clientActor = Context.ActorOf(clientActorProps, actorName);
                }
            }

            return new SpectroscopyClientActorInfo(getClientActor, clientActor);
        }

        /// <summary>
        /// Mirrors the camera lookup with Spectrograph1 to Spectrograph3 and
        /// SpectrographClientActor.
        /// </summary>
        private SpectroscopyClientActorInfo GetSpectrographClientActorForClientIdAndServiceInstanceNr(GetClientActor getClientActor)
        {
            IActorRef clientActor = ActorRefs.Nobody;

            string serviceName = string.Empty;

            switch (getClientActor.ServiceInstanceNumber)
            {
                case 1:
                    serviceName = "Spectrograph1";
                    break;
                case 2:
                    serviceName = "Spectrograph2";
                    break;
                case 3:
                    serviceName = "Spectrograph3";
                    break;
            }

            if (!string.IsNullOrEmpty(serviceName) && StateData.ServiceInstanceDictionary.ContainsKey(serviceName))
            {
                var actorName = $"{serviceName}_{getClientActor.ClientID}";
                clientActor = Context.Child(actorName);

                if (clientActor == ActorRefs.Nobody)
                {
                    var clientActorProps =
                        SpectrographClientActor.GetProps(StateData.ServiceInstanceDictionary[serviceName].MetadataAddress, getClientActor.ClientID);
                    clientActor = Context.ActorOf(clientActorProps, actorName);
                }
            }

            return new SpectroscopyClientActorInfo(getClientActor, clientActor);
        }


        /// <summary>
        /// The caller is passed in because the reply is sent from a continuation, where the actor's
        /// Sender can no longer be relied on.
        /// </summary>
        private void ReleaseClientActorAndNotifySender(SpectroscopyClientActorInfo clientActorInfo, IActorRef toNotify)
        {
            if (clientActorInfo != null && !clientActorInfo.ClientActor.IsNobody())
            {
                // Resolves to true if the child stops within 5 seconds.
                var stopTask = clientActorInfo.ClientActor.GracefulStop(TimeSpan.FromSeconds(5));

                stopTask.ContinueWith(t =>
                {
                    // Success gives an empty ReleaseClientActor; a false result, fault or
                    // cancellation gives an Exception object piped to the caller instead.
                    if (t.Status == TaskStatus.RanToCompletion && t.Result)
                    {
                        return new ReleaseClientActor();
                    }
                    else
                    {
                        return new Exception("Client Actor not Stopped within Timeout") as object;
                    }
                }, TaskContinuationOptions.ExecuteSynchronously).PipeTo(toNotify, Self);
            }
            else
            {
                // A null info or a Nobody actor has nothing to stop, so the acknowledgement is
                // sent at once.
                toNotify.Tell(new ReleaseClientActor(), Self);
            }
        }

    }
}
