/*
 * A static logging entry point for the whole process. It sends every message to one shared
 * LoggerMultiplexer, which passes it to each registered logger. The LogWithCall, LogInvoke and
 * LogFinished helpers put the calling method's type and name, found on the stack by
 * MethodAndClassNameFromStackHelper, in front of the text, and can add the properties of an
 * anonymous object. AddLoggerService, ClearLoggerServices and SetIgnoreLogLevel change the shared
 * multiplexer, so their effect reaches every caller.
 */
using System.Runtime.CompilerServices;

namespace ElvoTra.Base
{
    public class Logger
    {
        private static readonly LoggerMultiplexer loggerService = new LoggerMultiplexer();
        private const string invokePrefix = "Invoke: ";
        private const string finishedPrefix = "Finished: ";

        public static ILogger Instance { get { return loggerService; } }

        public static void Log(string message, LogLevel level = LogLevel.Info)
        {
            Instance.Log(message, level);
        }

        public static void LogWithCall()
        {
            // The stack helper reads frame 2, which is the code that called this method, so it
            // must be called directly from each public helper; adding another call in between
            // would report the wrong method.
            Log(MethodAndClassNameFromStackHelper.GetMethodAndClassNameStringFromStack(null));
        }

        public static void LogWithCall(string aMessage)
        {
            Log(MethodAndClassNameFromStackHelper.GetMethodAndClassNameStringFromStack(null) + ": " + aMessage);
        }

        /// <summary>
        /// A LogLevel argument picks this overload over the object one, so the level is not shown
        /// as a parameter.
        /// </summary>
        public static void LogWithCall(LogLevel aLevel)
        {
            Log(MethodAndClassNameFromStackHelper.GetMethodAndClassNameStringFromStack(null), aLevel);
        }

        public static void LogWithCall(string aMessage, LogLevel aLevel)
        {
            Log(MethodAndClassNameFromStackHelper.GetMethodAndClassNameStringFromStack(null) + ": " + aMessage, aLevel);
        }

        public static void LogWithCall(object aAnonymousParameterObject)
        {
            // Example: passing new { aNumber = 5, aString = "Hallo" } gives brackets that hold
            // aNumber: 5 and aString: Hallo after the method name.
            Log(MethodAndClassNameFromStackHelper.GetMethodAndClassNameStringFromStack(aAnonymousParameterObject));
        }

        public static void LogInvoke()
        {
            string callString = MethodAndClassNameFromStackHelper.GetMethodAndClassNameStringFromStack(null);
            // This gives lines such as "Invoke: Namespace.Type.Method()".
            Log(invokePrefix + callString);
        }

        public static void LogInvoke(object aAnonymousParameterObject)
        {
            string callString = MethodAndClassNameFromStackHelper.GetMethodAndClassNameStringFromStack(aAnonymousParameterObject);
            Log(invokePrefix + callString);
        }

        public static void LogFinished()
        {
            string callString = MethodAndClassNameFromStackHelper.GetMethodAndClassNameStringFromStack(null);
            Log(finishedPrefix + callString);
        }

        public static void LogFinished(string aMessage)
        {
            string callString = MethodAndClassNameFromStackHelper.GetMethodAndClassNameStringFromStack(null);
            Log(finishedPrefix + callString + ": " + aMessage);
        }

        /// <summary>
        /// Here the object stands for a return value, so the method brackets stay empty and its
        /// properties go after "Return:". For example, new { Result = 3 } gives "Finished:
        /// Namespace.Type.Method() Return: Result: 3".
        /// </summary>
        public static void LogFinished(object aAnonymousReturnParameterObject)
        {
            string callString = MethodAndClassNameFromStackHelper.GetMethodAndClassNameStringFromStack(null);
            callString = addReturnString(aAnonymousReturnParameterObject, callString);
            Log(finishedPrefix + callString);
        }

        private static string addReturnString(object aAnonymousParameterObject, string aLogMessage)
        {
            // A null object leaves the message unchanged; an object with no public properties
            // still adds " Return: " with nothing after it.
            if (aAnonymousParameterObject != null)
            {
                aLogMessage = aLogMessage + " Return: " + MethodAndClassNameFromStackHelper.GetAnonymousParametersOrNull(aAnonymousParameterObject);
            }
            return aLogMessage;
        }

        public static void AddLoggerService(ILogger logger)
        {
            loggerService.AddLogger(logger);
        }

        public static void ClearLoggerServices()
        {
            loggerService.ClearLoggers();
        }

        public static void SetIgnoreLogLevel(LogLevel level, bool ignore)
        {
            loggerService.SetIgnoreLogLevel(level, ignore);
        }
    }
}
