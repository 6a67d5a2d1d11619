/*
 * Base for components that lock a fixed set of COM parameters as one unit. Subclasses register
 * parameters with addParameterToLock, and callers pair Lock with Unlock. Subclass operations call
 * verifyLocked to demand that the lock is held. The lock token is the only state that marks the
 * component as locked.
 */
using System;
using System.Collections.Generic;
using ElvoTra.COM.Client;

namespace ElvoTra.COM
{
    public abstract class COMComponentLockBase : ICOMComponentLock
    {
        private readonly IWITecControlParameterLocker locker;
        private IDisposable lockToken;
        private readonly List<ICOMParameter> parameters = new List<ICOMParameter>();

        public COMComponentLockBase(IWITecControlParameterLocker aLocker)
        {
            locker = aLocker;
        }

        /// <summary>
        /// Throws if the component is already locked. Any failure inside LockParameters is
        /// swallowed and reported as false, and the component stays unlocked.
        /// </summary>
        public bool Lock()
        {
            if (lockToken != null)
            {
                throw new ElvoTraControlLockException("Lock called, but component already locked");
            }

            try
            {
                lockToken = locker.LockParameters(parameters);
                return true;
            }
            catch
            {
                ; // ignored
            }

            return false;
        }

        public void Unlock()
        {
            if (lockToken == null)
            {
                throw new ElvoTraControlLockException("Unlock called, but component not locked");
            }

            // Disposing the token releases the parameters, and clearing it lets Lock succeed
            // again.
            lockToken.Dispose();
            lockToken = null;
        }

        protected void addParameterToLock(ICOMParameter parameter)
        {
            parameters.Add(parameter);
        }

        protected void verifyLocked()
        {
            if (lockToken == null)
            {
                throw new ElvoTraControlLockException("component not locked");
            }
        }
    }
}
