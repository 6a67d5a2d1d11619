/*
 * Declares a single administrative action call that takes text and returns text.
 */
using System.Collections.Generic;using System.Runtime.InteropServices;
using ElvoTra.Base;

namespace ElvoTra.COM.Client
{
	public interface ICOMAdministrative
	{
		string ExecuteAdministrativeAction(string aAction);
	}	
}
