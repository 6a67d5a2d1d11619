/*
 * Declares a serializable exception whose constructors all pass an optional message and cause
 * straight to the base Exception.
 */
using System;
using System.Runtime.Serialization;

namespace ElvoTra.HDF5ImportExport
{
    /// <summary>
    /// Exception thrown when loading or saving a file fails
    /// </summary>
    [Serializable]
    public class HDF5WITFileException : Exception
    {
        public HDF5WITFileException()
        {
        }

        public HDF5WITFileException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException, so its details survive the wrap.
        /// </summary>
        public HDF5WITFileException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data when it is deserialized.
        /// </summary>
        protected HDF5WITFileException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
