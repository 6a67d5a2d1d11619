/*
 * Counts, per contract type, how many times this client has reserved an interface through the
 * shared interface manager under its own client id. The interface is handed back to the manager
 * only when the last counted reservation is released. A lock on the count dictionary serializes
 * adds and releases, including the remote calls made inside them.
 */
using System;
using System.Collections.Generic;

namespace ElvoTra.InstrumentationService.Contracts
{
    public class AccumulatingInterfaceLockHelper
    {
        readonly IInterfaceManagement InterfaceManager;
        readonly IDictionary<Type, uint> LockDict;
        readonly Guid ClientId;
        public AccumulatingInterfaceLockHelper(IInterfaceManagement aInterfaceManager, Guid aClientId)
        {
            if (aInterfaceManager == null)
                throw new ArgumentNullException(nameof(aInterfaceManager));
            InterfaceManager = aInterfaceManager;
            LockDict = new Dictionary<Type, uint>();
            ClientId = aClientId;
        }
        /// <summary>
        /// The manager is asked on every call, not only the first. The count rises only when the
        /// manager grants the reservation, and the manager's answer is returned either way.
        /// </summary>
        public bool AddLock<aInterface>()
        {
            lock (LockDict)
            {
                var interfaceTobeLocked = InterfaceManager.ReserveInterface(typeof(aInterface).Name, typeof(aInterface).Namespace, ClientId);
                if (interfaceTobeLocked)
                {
                    uint currentLocks = 0;
                    LockDict.TryGetValue(typeof(aInterface), out currentLocks);
                    LockDict[typeof(aInterface)] = currentLocks + 1;
                }
                return interfaceTobeLocked;
            }
        }
        public void ReleaseLock<aInterface>()
        {
            lock (LockDict)
            {
                uint currentLocks = 0;
                LockDict.TryGetValue(typeof(aInterface), out currentLocks);
                // Releasing a type that was never counted, or whose count is already 0, does
                // nothing.
                if (currentLocks <= 0)
                    return;

                currentLocks--;

                // Example: after two granted AddLock calls the count is 2. The first release
                // stores 1 and keeps the reservation; the second stores 0 and calls
                // ReleaseInterface. The count is written after that call, so if it throws, the
                // stored count stays at 1.
                if (currentLocks == 0)
                    InterfaceManager.ReleaseInterface(typeof(aInterface).Name, typeof(aInterface).Namespace, ClientId);

                LockDict[typeof(aInterface)] = currentLocks;
            }
        }
    }
}
