/*
 * Serializable exception with the usual constructor set: empty, message-only, and message plus the
 * inner exception that caused it.
 */
using System;
using System.Runtime.Serialization;

namespace ElvoTra.ParticleScout.Import
{
    [Serializable]
    public class ImageCoordinatesParseException : Exception
    {
        public ImageCoordinatesParseException()
        {
        }

        public ImageCoordinatesParseException(string message) : base(message)
        {
        }

        public ImageCoordinatesParseException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Used during deserialization to restore the base Exception's stored fields, together with
        /// the Serializable attribute above.
        /// </summary>
        protected ImageCoordinatesParseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
