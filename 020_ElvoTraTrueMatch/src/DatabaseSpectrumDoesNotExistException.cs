/*
 * Exception type for a requested database spectrum that does not exist, with the usual three
 * constructors plus serialization support.
 */
using System;
using System.Runtime.Serialization;

namespace ElvoTra.TrueMatch;

[Serializable]
public class DatabaseSpectrumDoesNotExistException : Exception
{
    public DatabaseSpectrumDoesNotExistException()
    {
    }

    public DatabaseSpectrumDoesNotExistException(string message)
        : base(message)
    {
    }

    public DatabaseSpectrumDoesNotExistException(string message, Exception inner)
        : base(message, inner)
    {
    }

    /// <summary>
    /// Called when a serialized instance is restored, passing the stored data to Exception.
    /// </summary>
    protected DatabaseSpectrumDoesNotExistException(SerializationInfo info, StreamingContext context) : base(info, context)
    {

    }
}
