/*
 * Lets hardware code report its description, exceptions by method name, working state, and when to
 * ignore never-working hardware.
 */
using System;

namespace ElvoTra.Base
{
	public interface IHardwareReporter
	{
		void SetHardwareDescription(string description, string neverWorkingHelp=null);
		void HardwareException(string methodName, Exception e);
		void HardwareWorking();		
		void IgnoreHardwareIfNeverWorking();
	}


}
