/*
 * Holds client manager state: a dictionary of device instance descriptions keyed by string, plus a
 * list of actors waiting for the next update. Each With method returns a new object that copies
 * the other field from the previous one and leaves the original untouched.
 * NotifyAndClearInfoReceivers is the exception: it sends the given infos to every waiting actor
 * and then empties this object's own list in place.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Akka.Actor;
using ElvoTra.InstrumentationService.Contracts;

namespace ElvoTra.SpectroscopyClient
{
    public class ClientManagerStateData
    {
        public readonly IImmutableDictionary<string, DeviceInstanceDescription> ServiceInstanceDictionary;
        /// <summary>
        /// Unlike the dictionary, this field is not readonly because NotifyAndClearInfoReceivers
        /// reassigns it.
        /// </summary>
        private IImmutableList<IActorRef> NotifyWhenUpToDate;

        public ClientManagerStateData()
        {
            ServiceInstanceDictionary = ImmutableDictionary<string, DeviceInstanceDescription>.Empty;
            NotifyWhenUpToDate = ImmutableList<IActorRef>.Empty;
        }

        /// <summary>
        /// Copies both fields so the overloads below replace just one of them.
        /// </summary>
        private ClientManagerStateData(ClientManagerStateData previous)
        {
            ServiceInstanceDictionary = previous.ServiceInstanceDictionary;
            NotifyWhenUpToDate = previous.NotifyWhenUpToDate;
        }

        private ClientManagerStateData(ClientManagerStateData previous,
            IDictionary<string, DeviceInstanceDescription> instanceDict) : this(previous)
        {
            // The dictionary is copied into an immutable one, so later changes to the caller's
            // dictionary do not show up here.
            ServiceInstanceDictionary = instanceDict.ToImmutableDictionary();
        }

        private ClientManagerStateData(ClientManagerStateData previous, IActorRef aActorToNotify) : this(previous)
        {
            // Builds a new list with the actor appended; the same actor added twice is notified
            // twice.
            NotifyWhenUpToDate = ImmutableList.Create(previous.NotifyWhenUpToDate.Append(aActorToNotify).ToArray());
        }

        public ClientManagerStateData WithServiceInstanceDescriptions(IDictionary<string, DeviceInstanceDescription> instanceDict)
        {
            return new ClientManagerStateData(this, instanceDict);
        }

        public ClientManagerStateData WithInfoReceiver(IActorRef aActorToNotify)
        {
            return new ClientManagerStateData(this, aActorToNotify);
        }

        public void NotifyAndClearInfoReceivers(
            ClientInstanceManagerActor.UpdateClientInstanceInfos clientInfos)
        {
            NotifyWhenUpToDate.ToList().ForEach(actor => actor.Tell(clientInfos));
            // Only this object's list is cleared; older or newer state objects keep their own
            // lists.
            NotifyWhenUpToDate = ImmutableList<IActorRef>.Empty;
        }
    }
}
