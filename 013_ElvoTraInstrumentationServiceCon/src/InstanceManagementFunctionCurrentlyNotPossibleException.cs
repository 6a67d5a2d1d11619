/*
 * Exception for instance-management functions that cannot run at present. The serialization
 * constructor lets it be rebuilt from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace ElvoTra.InstrumentationService.Contracts
{
    [System.Serializable()]
    public class InstanceManagementFunctionCurrentlyNotPossibleException : Exception
    {
        public InstanceManagementFunctionCurrentlyNotPossibleException(string message) : base(message)
        {
        }

        public InstanceManagementFunctionCurrentlyNotPossibleException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
