/*
 * Exception that names a parameter type which has no view model.
 */
using System;
using ElvoTra.COM.Client;

namespace ElvoTra.COM
{
    public sealed class ParameterTypeUnknownException : Exception
    {
        public ParameterTypeUnknownException(ElvoTraParameterType aType) : base("ElvoTraParameterType unknown: " + aType)
        {
        }
    }
}
