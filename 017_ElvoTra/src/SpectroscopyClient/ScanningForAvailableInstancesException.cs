/*
 * Serializable exception carrying only a message supplied by the caller; the second constructor
 * lets it be rebuilt from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace ElvoTra.SpectroscopyClient
{
    [Serializable]
    public class ScanningForAvailableInstancesException : Exception
    {

        public ScanningForAvailableInstancesException(string message) : base(message)
        {
        }

        public ScanningForAvailableInstancesException(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }
    }
}
