/*
 * Splits the control client into four contracts. The first covers connecting, taking and releasing
 * write access, and raw access to the subsystem tree and its interfaces. The second covers
 * administrative actions on the sequencer and on subsystem locks. The third covers parameter locks
 * that return IDisposable handles, and the fourth covers typed parameter lookup by name.
 * GetSubSystemsList hands the caller the COM list type directly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BasicUniversalCOMServerLib;

namespace ElvoTra.COM.Client
{
	public interface IWITecControlCOMClient
	{
		void Connect();

		void Disconnect();

		bool RequestWriteAccess();

		void ReleaseWriteAccess();

		CBUCSSubSystemsList GetSubSystemsList(string Name, int SubSystemsDepth);

		T GetSubSystemDefaultInterface<T>(string aParameter);

		void ReleaseSubSystemInterface(object aInterface);
	}
	
	public interface IWITecControlAdministrativeActions
	{
		bool DisableSequencer();

		bool EnableSequencer();

		/// <summary>
		/// The int returned here has the same type as the token that UnlockSubsystems takes.
		/// </summary>
		int LockSubsystems(IEnumerable<string> subSystems);

		void UnlockSubsystems(int token);

		void PingOfLife();
	}

	public interface IWITecControlParameterLocker
	{
		IDisposable LockParameter(ICOMParameter aParameter);	
		
		IDisposable LockParameters(IEnumerable<ICOMParameter> aParametersCollection);
		IDisposable LockParameterByName(string parameterName);
		IDisposable LockParametersByName(IEnumerable<string> parameterName);
	}

	public interface IWITecControlParameters
	{
		/// <summary>
		/// Async and cancellable; each description carries a parameter's name, kind and
		/// write-access flag.
		/// </summary>
		Task<List<ElvoTraControlParameterDescription>> GetAllParameterDescriptions(System.Threading.CancellationToken ct);

		ICOMEnumParameter GetEnumParameter(string aParameter);

		ICOMBoolParameter GetBoolParameter(string aParameter);

		ICOMIntParameter GetIntParameter(string aParameter);

		ICOMFloatParameter GetFloatParameter(string aParameter);

		ICOMTriggerParameter GetTriggerParameter(string aParameter);
		ICOMStringParameter GetStringParameter(string aParameter);

		/// <summary>
		/// Takes any ICOMParameter, so this single call accepts every typed parameter returned by
		/// the Get...Parameter methods above.
		/// </summary>
		void ReleaseParameter(ICOMParameter aParameter);
	}
}
