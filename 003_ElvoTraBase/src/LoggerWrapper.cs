/*
 * Wraps another logger and puts a fixed prefix and a delimiter in front of every message. The
 * prefix can be a type's name, and the generic form takes it from its type argument.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.Base
{
    [ExcludeFromCodeCoverage]
    public class LoggerWrapper : ILogger
    {
        private readonly string preString;
        private readonly ILogger loggerService;
        private readonly string delimiter;

        public LoggerWrapper(ILogger aLoggerService, string aPreString, string aDelimiter = " - ")
        {
            if (aLoggerService == null)
                throw new ArgumentNullException("LoggerWrapper: LoggerService is null");

            preString = aPreString;
            loggerService = aLoggerService;
            delimiter = aDelimiter;
        }

        /// <summary>
        /// Type.Name has no namespace, so LoggerWrapper&lt;Foo&gt; logs "Foo - message".
        /// </summary>
        public LoggerWrapper(ILogger aLoggerService, Type aType, string aDelimiter = " - ") : this(aLoggerService, aType.Name, aDelimiter)
        {
        }

        /// <summary>
        /// Explicit interface implementation: Log is callable only through an ILogger reference.
        /// </summary>
        void ILogger.Log(string message, LogLevel level)
        {
            loggerService.Log(preString + delimiter + message, level);
        }
    }

    [ExcludeFromCodeCoverage]
    public class LoggerWrapper<T> : LoggerWrapper
    {
        public LoggerWrapper(ILogger logger) : base(logger, typeof(T))
        {
        }
    }
}
