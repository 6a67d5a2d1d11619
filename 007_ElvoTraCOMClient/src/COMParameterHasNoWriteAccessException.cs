/*
 * Exception thrown when a write is attempted on a status parameter; its message is the parameter
 * name.
 */
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.COM.Client;

using System;

public class COMParameterHasNoWriteAccessException : Exception
{
    [ExcludeFromCodeCoverage]
    public COMParameterHasNoWriteAccessException(string parameter) : base(parameter)
    {
    }
}
