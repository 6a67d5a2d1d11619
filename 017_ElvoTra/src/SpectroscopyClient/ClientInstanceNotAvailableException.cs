/*
 * Serializable exception that formats the client instance number into its message and keeps it in
 * a public read-only field.
 */
using System;
using System.Runtime.Serialization;

namespace ElvoTra.SpectroscopyClient
{
    [Serializable]
    public class ClientInstanceNotAvailableException : Exception
    {
        public readonly int RequestedInstance;

        public ClientInstanceNotAvailableException(int aInstanceNr) : base(string.Format("Client Instance Nr.{0} is not available", aInstanceNr))
        {
            RequestedInstance = aInstanceNr;
        }

        /// <summary>
        /// Serialization constructor that passes the stored data to the base class when the
        /// exception is deserialized.
        /// </summary>
        public ClientInstanceNotAvailableException(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }
    }
}
