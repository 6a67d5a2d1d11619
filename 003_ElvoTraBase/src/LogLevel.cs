/*
 * Log severity levels, with implicit values from Debug (0) to WPFError (8).
 */
using System.Diagnostics;
using ElvoTra.Base.Persistence;

namespace ElvoTra.Base
{
	public enum LogLevel
	{
		Debug,
		Detail,
		Info,
		Status,
		SensitiveInfo,
		UserAction,
		Warning,
		Error,
		WPFError
	}
}
