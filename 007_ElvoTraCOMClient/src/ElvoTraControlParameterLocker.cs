/*
 * Locks server subsystems named after parameters through the administrative actions and hands back
 * one disposable token per lock. A local list of live tokens makes the locker reject names it has
 * already locked. Disposing a token removes it from that list and unlocks the server token. All
 * list access happens under synchronisationLockObject. A server refusal that arrives as
 * UnauthorizedAccessException becomes ParameterLockedByOtherApplicationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.COM.Client
{
    public class ParameterAlreadyLockedException : ParameterLockerException
    {
        [ExcludeFromCodeCoverage]
        public ParameterAlreadyLockedException(IEnumerable<string> parameters) :
            base("Following Parameters are already locked: " + String.Join("\n\r", parameters))
        {

        }
    }

    public class ParameterLockedByOtherApplicationException : ParameterLockerException
    {
        [ExcludeFromCodeCoverage]
        public ParameterLockedByOtherApplicationException(IEnumerable<string> parameters, System.Exception innerException) :
            base("Unable to lock on of the following parameters: " + String.Join("\n\r", parameters), innerException)
        {

        }
    }

    public class ElvoTraControlParameterLocker : IWITecControlParameterLocker
    {
        private readonly IWITecControlAdministrativeActions adminActions;

        private readonly List<ParameterLockToken> lockTokenList = new List<ParameterLockToken>();
        private readonly object synchronisationLockObject = new object();

        public ElvoTraControlParameterLocker(IWITecControlAdministrativeActions aAdminActions)
        {
            adminActions = aAdminActions;
        }

        [ExcludeFromCodeCoverage]
        IDisposable IWITecControlParameterLocker.LockParameter(ICOMParameter aParameter)
        {
            return checkAndLockParameters(new List<String> { aParameter.GetParameterName() });
        }

        [ExcludeFromCodeCoverage]
        IDisposable IWITecControlParameterLocker.LockParameters(IEnumerable<ICOMParameter> aParametersCollection)
        {
            // Only this overload rejects an empty collection, because LockParametersByName passes
            // an empty one straight on.
            if (!aParametersCollection.Any())
            {
                throw new ParameterLockerException("aParametersCollection must not be empty");
            }

            // Select is lazy, and the sequence is enumerated again during checking, during locking
            // and later from the stored token, so GetParameterName runs each time.
            return checkAndLockParameters(aParametersCollection.Select(x => x.GetParameterName()));

        }

        [ExcludeFromCodeCoverage]
        IDisposable IWITecControlParameterLocker.LockParameterByName(string aParameter)
        {
            return checkAndLockParameters(new List<String> { aParameter });
        }

        [ExcludeFromCodeCoverage]
        IDisposable IWITecControlParameterLocker.LockParametersByName(IEnumerable<string> aParametersCollection)
        {
            // The caller's collection is stored in the token as it is, so changing it later
            // changes which names count as locked.
            return checkAndLockParameters(aParametersCollection);
        }

        [ExcludeFromCodeCoverage]
        private ParameterLockToken checkAndLockParameters(IEnumerable<string> parameters)
        {
            // Checking and locking under one lock keeps two threads from both passing the check
            // for the same name.
            lock (synchronisationLockObject)
            {
                verifyParametersNotAlreadyLocked(parameters);

                var token = lockParameters(parameters);

                lockTokenList.Add(token);

                return token;
            }
        }

        private ParameterLockToken lockParameters(IEnumerable<string> parameters)
        {
            var tokenID = 0;
            try
            {
                // Only UnauthorizedAccessException is translated. Any other exception propagates,
                // and no token is created or stored.
                tokenID = adminActions.LockSubsystems(parameters);
            }
            catch(System.UnauthorizedAccessException ex)
            {
                throw new ParameterLockedByOtherApplicationException(parameters, ex);
            }

            return new ParameterLockToken(tokenID, parameters, unlock);
        }

        private void verifyParametersNotAlreadyLocked(IEnumerable<string> parameters)
        {
            // For example, if a live token holds A and B and the request is for B and C, the
            // request throws and lists B.
            List<string> alreadyLockedParameters = getAlreadyLockedParameters(parameters);
            if (alreadyLockedParameters.Any())
            {
                throw new ParameterAlreadyLockedException(alreadyLockedParameters);
            }
        }

        private List<string> getAlreadyLockedParameters(IEnumerable<string> parameters)
        {
            var alreadyLockedParameters = new List<String>();
            // Matching uses the default case-sensitive string equality. A name held by two tokens
            // is listed twice, and the cost grows with names × tokens × token size.
            foreach (var parameterName in parameters)
            {
                foreach (var token in lockTokenList)
                {
                    if (token.Parameters.Contains(parameterName))
                    {
                        alreadyLockedParameters.Add(parameterName);
                    }
                }
            }
            return alreadyLockedParameters;
        }

        private void unlock(ParameterLockToken token)
        {
            lock (synchronisationLockObject)
            {
                // The token leaves the local list before the server unlock. If that unlock throws,
                // the names are already free locally.
                lockTokenList.Remove(token);
                adminActions.UnlockSubsystems(token.TokenID);
            }
        }

        /// <summary>
        /// Stands for one server lock. Dispose unlocks it once, and any later call does nothing.
        /// </summary>
        private class ParameterLockToken : IDisposable
        {
            private readonly Action<ParameterLockToken> unlockAction;
            private bool isDisposed = false;
            public IEnumerable<string> Parameters { get; private set; }
            public int TokenID { get; private set; }

            public ParameterLockToken(int tokenID, IEnumerable<string> parameters, Action<ParameterLockToken> aUnlockAction)
            {
                Parameters = parameters;
                TokenID = tokenID;
                unlockAction = aUnlockAction;
            }

            public void Dispose()
            {
                if (isDisposed)
                {
                    return;
                }
                // The flag is set before the unlock runs, so an unlock that throws is not retried
                // by a second Dispose.
                isDisposed = true;

                unlockAction(this);
            }
        }
    }
}
