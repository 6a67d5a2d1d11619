/*
 * Provides two server clients. ElvoTraControlCOMClient builds a header from a key and the client
 * identifier and puts it in front of every subsystem name and every administrative action, and it
 * sends those actions through the administration interface. ElvoTraControlSimpleCOMClient keeps
 * the base null header, so names go to the server unprefixed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using BasicUniversalCOMServerLib;

namespace ElvoTra.COM.Client
{
    public class ClientIdentifierClass
    {
        public string ClientIdentifier { get; }

        public ClientIdentifierClass(string aClientIdentifier)
        {
            ClientIdentifier = aClientIdentifier;
        }
    }

    public class ElvoTraControlCOMClient : COMClientBase, ICOMAdministrative
    {
        private readonly string clientIdentifier;

        public ElvoTraControlCOMClient(ClientIdentifierClass aClientIdentifierClass, string aServerName = null)
            : base(aServerName)
        {
            // The identifier is copied once, so aClientIdentifierClass must not be null.
            clientIdentifier = aClientIdentifierClass.ClientIdentifier;
        }

        #region ICOMAdministrative
        [ExcludeFromCodeCoverage]
        [MethodImpl(MethodImplOptions.Synchronized)]
        String ICOMAdministrative.ExecuteAdministrativeAction(String aActionOrNull)
        {
            // The core reference is read before the connection check. A core object that lacks
            // IBUCSCoreAndAdministration makes the cast throw InvalidCastException.
            var bucsCore = wcCoreInterface;
            throwExceptionIfNotConnected();

            String parameter = getHeader();
            // With a null action, only the header is sent.
            if (aActionOrNull != null)
            {
                parameter += aActionOrNull;
            }
            return ((IBUCSCoreAndAdministration)bucsCore).AdministrativeAction(parameter);
        }
        #endregion

        [ExcludeFromCodeCoverage]
        protected override string getHeader()
        {
            // Produces text of the form "{ElvoTraKey= <key>, ClientId= <id>}" that precedes every
            // subsystem name and action.
            return "{ElvoTraKey= " + getMagicKey() + ", ClientId= " + clientIdentifier + "}";
        }

        [ExcludeFromCodeCoverage]
        private String getMagicKey()
        {
            // Returns a fixed string that getHeader embeds after "ElvoTraKey=".
            return "MAGIC_KEY_PLACEHOLDER";
        }
    }

    public class ElvoTraControlSimpleCOMClient : COMClientBase
    {
        public ElvoTraControlSimpleCOMClient(string aServerName = null)
             : base(aServerName)
        {
            
        }
    }


}
