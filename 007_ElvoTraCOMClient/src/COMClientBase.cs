/*
 * Keeps one connection to the COM server's core object on a named machine, or on the local machine
 * when no name is given. Connect resolves a fixed class ID on that server and stores the created
 * object in wcCoreInterface. Every subsystem lookup checks for a connection and prefixes its name
 * with getHeader(), which derived classes override. Write access is requested through the core
 * object and tracked in hasWriteAccess. Disconnecting hands write access back before it releases
 * the COM object. Most entry points are marked Synchronized, so they serialize on the instance.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BasicUniversalCOMServerLib;
using ElvoTra.Base;

namespace ElvoTra.COM.Client
{
    [ExcludeFromCodeCoverage]
    public class COMClientException : Exception
    {
        /// <summary>
        /// Prefixes every message with the server name. For example, server "LAB1" and message "x"
        /// give "LAB1: x".
        /// </summary>
        public COMClientException(string serverName, string message)
            : base(serverName + ": " + message)
        {

        }

        public COMClientException(string serverName, string message, Exception innerException)
            : base(serverName + ": " + message, innerException)
        {

        }
    }

    public abstract class COMClientBase : IWITecControlCOMClient, IDisposable
    {
        /// <summary>
        /// A non-null value is the only sign of being connected. The field is protected so that
        /// derived clients can cast it to other server interfaces.
        /// </summary>
        protected IBUCSCore wcCoreInterface = null;
        private readonly string serverName;
        /// <summary>
        /// Lets releaseWriteAccess skip the server call when no access was granted.
        /// </summary>
        private bool hasWriteAccess;
        [ExcludeFromCodeCoverage]
        private bool isConnected()
        {
            return wcCoreInterface != null;
        }

        [ExcludeFromCodeCoverage]
        public COMClientBase(string aServerName)
        {
            // A null server name falls back to the local machine name, so serverName is never
            // null.
            serverName = aServerName ?? Environment.MachineName;
        }

        [ExcludeFromCodeCoverage]
        [MethodImpl(MethodImplOptions.Synchronized)]
        CBUCSSubSystemsList IWITecControlCOMClient.GetSubSystemsList(string aName, int aSubSystemsDepth)
        {
            throwExceptionIfNotConnected();
            return wcCoreInterface.GetSubSystemsList(aName, aSubSystemsDepth);
        }

        [ExcludeFromCodeCoverage]
        [MethodImpl(MethodImplOptions.Synchronized)]
        T IWITecControlCOMClient.GetSubSystemDefaultInterface<T>(string aParameter)
        {
            throwExceptionIfNotConnected();
            // The base getHeader returns null, and string concatenation treats null as empty, so
            // the plain client passes aParameter unchanged.
            return wcCoreInterface.GetSubSystemDefaultInterface(getHeader() + aParameter);
        }

        protected virtual string getHeader()
        {
            return null;
        }

        [ExcludeFromCodeCoverage]
        void IWITecControlCOMClient.ReleaseSubSystemInterface(object aInterface)
        {
            // Unlike the other entry points, this one needs no connection check, because it only
            // decrements the runtime wrapper count of the given COM object.
            Marshal.ReleaseComObject(aInterface);
        }

        #region Connection
        [ExcludeFromCodeCoverage]
        [MethodImpl(MethodImplOptions.Synchronized)]
        void IWITecControlCOMClient.Connect()
        {
            // Connect refuses to run twice rather than replacing the existing object, so callers
            // must Disconnect first.
            if (isConnected())
            {
                throw new COMClientException(serverName, "Connect called, but client already connected");
            }

            string progId = "C45E77CE-3D66-489A-B5E2-159F443BD1AA";
            Type diType = null;
            try
            {
                // With throwOnError set to true, lookup failures surface as exceptions, which are
                // wrapped with the server name.
                diType = Type.GetTypeFromCLSID(new Guid(progId), serverName, true);
            }
            catch (Exception exception)
            {
                throw new COMClientException(serverName, "GetTypeFromCLSID() threw exception", exception);
            }

            if (diType == null)
            {
                throw new COMClientException(serverName, "Could not load Type for GUID " + progId + " from Server " + serverName + ". Type-Library installed correctly ?");
            }

            try
            {
                // The as cast yields null when the created object lacks IBUCSCore. The
                // COMClientException thrown for that case is caught by the catch below and
                // rewrapped as the inner exception.
                wcCoreInterface = Activator.CreateInstance(diType) as IBUCSCore;

                if (wcCoreInterface == null)
                {
                    throw new COMClientException(serverName, "Create Instance of IBUCSCoreAndAdministration returned null");
                }
            }
            catch (Exception ex)
            {
                // When the exception message contains this code, an extra error log line is
                // written; in every case the exception is rethrown wrapped.
                if (ex.Message.Contains("80040154"))
                {
                    Logger.LogWithCall("Exception creating IBUCSCore Instance, is ElvoTraControl installed correctly?\n\n" + ex.ToString(), LogLevel.Error);
                }

                throw new COMClientException(serverName, "Could not instanciate an Object of the Core Interface class.", ex);
            }
        }

        [ExcludeFromCodeCoverage]
        [MethodImpl(MethodImplOptions.Synchronized)]
        void IWITecControlCOMClient.Disconnect()
        {
            disconnect();
        }
        #endregion

        #region Write Access
        [ExcludeFromCodeCoverage]
        [MethodImpl(MethodImplOptions.Synchronized)]
        void IWITecControlCOMClient.ReleaseWriteAccess()
        {
            releaseWriteAccess();
        }

        private void releaseWriteAccess()
        {
            // The finally block clears the flag even if the server call throws, so a failed
            // release is never retried.
            if (hasWriteAccess)
            {
                try
                {
                    (wcCoreInterface as IBUCSAccess).RequestWriteAccess(false);
                }
                finally
                {
                    hasWriteAccess = false;
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        bool IWITecControlCOMClient.RequestWriteAccess()
        {
            throwExceptionIfNotConnected();

            var bucsAccess = wcCoreInterface as IBUCSAccess;
            // A core object without the IBUCSAccess interface is reported as having no write
            // access, and the flag is left unchanged.
            if (bucsAccess == null)
            {
                return false;
            }
            hasWriteAccess = bucsAccess.RequestWriteAccess(true);
            // The result of the request is overwritten by the server's own answer, so the flag
            // reflects what HasWriteAccess reports.
            hasWriteAccess = bucsAccess.HasWriteAccess();

            return hasWriteAccess;
        }
        #endregion

        #region Private Methods
        [ExcludeFromCodeCoverage]
        protected void throwExceptionIfNotConnected()
        {
            if (!isConnected())
            {
                throw new COMClientException(serverName, "Client not connected Exception");
            }
        }

        [ExcludeFromCodeCoverage]
        private void disconnect()
        {
            // Does nothing when not connected. Write access is handed back while the core object
            // is still alive, and only then is the object fully released.
            if (wcCoreInterface != null)
            {
                try
                {
                    releaseWriteAccess();

                    Marshal.FinalReleaseComObject(wcCoreInterface);
                }
                catch (Exception ex)
                {
                    throw new COMClientException(serverName, "Exception while disconnecting", ex);
                }
                finally
                {
                    // Clearing the field in finally marks the client as disconnected even when the
                    // release throws.
                    wcCoreInterface = null;
                }
            }
        }
        #endregion

        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
            try
            {
                // Every exception is swallowed, so disposing never throws.
                disconnect();
            }
            catch { }
        }
    }
}
