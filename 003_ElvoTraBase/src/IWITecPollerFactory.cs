/*
 * Creates named pollers from a cancellable poll callback and an interval, started at once unless
 * autoStart is false, and takes them back through Release.
 */
using System;

namespace ElvoTra.Base
{
    public interface IWITecPollerFactory
	{
		IWITecPoller CreatePoller(string aName, Func<System.Threading.CancellationToken,bool> aPollAction, TimeSpan aPollInterval, bool autoStart=true);
		void Release(IWITecPoller aPoller);
    }
}
