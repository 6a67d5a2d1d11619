/*
 * Window closing contracts: a public try-close request, and an internal admin that registers close
 * and maximize callbacks and reports closing.
 */
using System;

namespace ElvoTra.Base
{
	public interface ICloseRequestable
	{
		bool TryClose();
	}

	internal interface IWindowOpenInfoAdmin
	{
		void RegisterEvents(Action aOnCloseDesired, Action aOnMaximizeWindowDesired);
		void UnregisterEvents();
		void ClosedByWindow();
		bool TryCloseByWindow();
	}
}
