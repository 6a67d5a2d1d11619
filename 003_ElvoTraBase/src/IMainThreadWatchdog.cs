/*
 * Exposes WatchdogEvent; when it fires is up to the implementation.
 */
using System;

namespace ElvoTra.Base
{
	public interface IMainThreadWatchdog
	{
		event Action WatchdogEvent;
	}
}
