/*
 * Two logging contracts. The extended one sets an identifier and fills in the calling member's
 * name through CallerMemberName, and both default to Info.
 */
namespace ElvoTra.Base
{
	public interface ILogger
	{
		void Log(string message, LogLevel level = LogLevel.Info);
	}

	public interface IExtendedLogger
	{
		void SetIdentifierName(string aIdentifier);
		void Log(string message, LogLevel level = LogLevel.Info, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = "");
	}
}
