using System;
using System.Runtime.Serialization;

namespace ElvoTra.SpectrographService.Contracts
{
    // The faults that the spectrograph contracts declare ([FaultContract]); the client reads them
    // from FaultException<T>.Detail, so each one keeps the serialization constructor.

    [Serializable]
    public class SpectrographCalibrationException : Exception
    {
        public SpectrographCalibrationException(string message) : base(message) { }
        /// <summary>
        /// This passes the data on to base, so Message is restored when the fault detail is read
        /// back.
        /// </summary>
        protected SpectrographCalibrationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// A new fault type needs [Serializable] and both constructors, like the ones here.
    /// </summary>
    [Serializable]
    public class InvalidSpectrographException : Exception
    {
        /// <summary>
        /// The message is the only payload. Any extra field would need its own entry in the
        /// SerializationInfo.
        /// </summary>
        public InvalidSpectrographException(string message) : base(message) { }
        protected InvalidSpectrographException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class InvalidSpectrographPositionException : Exception
    {
        public InvalidSpectrographPositionException(string message) : base(message) { }
        protected InvalidSpectrographPositionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class MoveToPositionNotPossibleException : Exception
    {
        public MoveToPositionNotPossibleException(string message) : base(message) { }
        protected MoveToPositionNotPossibleException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class WritingActonGratingValuesFailedException : Exception
    {
        public WritingActonGratingValuesFailedException(string message) : base(message) { }
        protected WritingActonGratingValuesFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
