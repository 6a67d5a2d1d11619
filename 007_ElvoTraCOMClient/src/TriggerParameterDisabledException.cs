/*
 * Raised when firing a trigger fails because the server reports the trigger as disabled.
 */
namespace ElvoTra.COM.Client;

using System;

public class TriggerParameterDisabledException : Exception
{
    public TriggerParameterDisabledException(string message)
        : base(message)
    {
    }
}
