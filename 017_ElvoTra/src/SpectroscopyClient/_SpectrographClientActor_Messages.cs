/*
 * Message types the client actors receive, plus static helpers that keep a lock count per
 * interface. Lock and Unlock carry only their type argument, while the function messages carry a
 * delegate run against a proxy. The helpers reserve an interface on the server only on the first
 * lock and release it only when the count returns to zero. That way, repeated locks from one
 * client cost a single server reservation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.InstrumentationService.Contracts;

namespace ElvoTra.SpectroscopyClient
{
    #region Exceptions
  
    public class ProxiesNotOpenException : Exception { public ProxiesNotOpenException(string message) : base(message) { } };

    #endregion

    #region Messages from Client

    /// <summary>
    /// Empty marker messages; the type argument alone selects the interface.
    /// </summary>
    public class Lock<T> where T : class { }
    public class Unlock<T> where T : class { }    
    public class PerformClientFunction<T>
    {
        public readonly Func<T, object> FunctionToPerform;
        public PerformClientFunction(Func<T, object> aFunctionToPerform)
        {
            FunctionToPerform = aFunctionToPerform;
        }
    }

    public class PerformAsyncClientFunction<InterfaceType>
    {
        public readonly Func<InterfaceType, object> AsyncFuncToPerform;
        public PerformAsyncClientFunction(Func<InterfaceType, object> aAsyncFunctionToPerform)
        {
            AsyncFuncToPerform = aAsyncFunctionToPerform;
        }
    }

    #endregion

    #region Helper Functions

    public static class SpectroscopyClientHelper
    {
        /// <summary>
        /// A restarted actor starts with no locks: every lock it held is sent to it again, as often
        /// as it was counted, and then the message that failed, with its original sender.
        /// </summary>
        public static void ResendInterfaceLocksAndLastMessage(IDictionary<Type, int> lockDict, Func<Type, object> getLockMessage, Akka.Actor.IActorRef self, object lastMessage, Akka.Actor.IActorRef lastSender)
        {
            // ToList takes a snapshot of the entries first. Example: a count of 2 sends two lock
            // messages with no sender, so their replies go to dead letters.
            foreach (var kvp in lockDict.Where(kvp => kvp.Value > 0).ToList())
                for (int i = 0; i < kvp.Value; i++)
                    self.Tell(getLockMessage(kvp.Key), Akka.Actor.ActorRefs.NoSender);
            // Sent after the locks, so the mailbox handles it once the locks are back in place.
            if (lastMessage != null)
                self.Tell(lastMessage, lastSender);
        }

        public static void ReleaseAllInterfaces(IDictionary<Type, int> lockDict, IInterfaceManagement interfaceManagement, Guid clientId)
        {
            // Releases each held interface once, whatever its count, and leaves the counts
            // unchanged.
            lockDict.Where(kvp => kvp.Value > 0).ToList().ForEach(kvp => interfaceManagement.ReleaseInterface(kvp.Key.Name, kvp.Key.Namespace, clientId));
        }

        public static int LockInterfaceWithLockDict<InterfaceType>(Lock<InterfaceType> lockMsg, Guid clientId, IDictionary<Type, int> lockDict, IInterfaceManagement interfaceManagement) where InterfaceType : class
        {
            if (!lockDict.ContainsKey(typeof(InterfaceType)))
                return 0;  // Lock Dict does not know Interface Type.

            // Example: a count of 0 becomes 1 if the server grants the reservation, or stays 0 and
            // is returned if it refuses. A count of 3 becomes 4 with no server call.
            if (lockDict[typeof(InterfaceType)] == 0)
            {
                // This is the first ref count
                if (interfaceManagement.ReserveInterface(typeof(InterfaceType).Name, typeof(InterfaceType).Namespace, clientId))
                    lockDict[typeof(InterfaceType)] = 1;
                else
                    return lockDict[typeof(InterfaceType)];  // Interface could not be locked.
            }
            else
                lockDict[typeof(InterfaceType)] = lockDict[typeof(InterfaceType)] + 1;

            return lockDict[typeof(InterfaceType)];
        }

        public static int UnlockInterfaceWithLockDict<InterfaceType>(Unlock<InterfaceType> unlockMsg, Guid clientId, IDictionary<Type, int> lockDict, IInterfaceManagement interfaceManagement) where InterfaceType : class
        {
            if (!lockDict.ContainsKey(typeof(InterfaceType)))
                return 0;  // Lock Dict does not know Interface Type.

            // Unlocking at a count of 0 does nothing and returns 0. At 1, the server release runs
            // before the count drops to 0, so a throwing release leaves the count at 1.
            if (lockDict[typeof(InterfaceType)] != 0)
            {
                if (lockDict[typeof(InterfaceType)] == 1)
                {
                    interfaceManagement.ReleaseInterface(typeof(InterfaceType).Name, typeof(InterfaceType).Namespace, clientId);
                    lockDict[typeof(InterfaceType)] = 0;  // Decrement Interface lock.
                }
                else
                    lockDict[typeof(InterfaceType)] = lockDict[typeof(InterfaceType)] - 1;  // Decrement Interface lock.
            }

            return lockDict[typeof(InterfaceType)];
        }
    }
    #endregion
}
