/*
 * Creates threading helpers: a continuous repeater built from init, loop, stop and timeout
 * callbacks with a millisecond update period, plus named tasks and repeat helpers.
 */
using System;
using ElvoTra.Base.Persistence;
using ElvoTra.Base.Threading;

namespace ElvoTra.Base
{
	public interface ITaskHelperFactory
	{
		IRepeatActionContinuousHelper CreateContinuousHelper(Func<bool> aInitAction, Func<bool> aContinuousAction, Action aStopAction, Action aTimeoutAction, int aUpdateTimeMs, string aName);
		IWITecTask CreateElvoTraTask(string aName);
		RepeatActionHelper CreateRepeatActionHelper(string aName);
	}
}
