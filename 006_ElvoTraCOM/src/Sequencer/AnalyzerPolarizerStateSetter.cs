/*
 * Applies a requested analyzer and polarizer configuration to the optic control parameters. The
 * constructor looks up each parameter once by path and keeps null for any that are missing.
 * SetState first checks that every enabled setting has its parameter and that the polarizer
 * selection and lambda/4 coupling permit it. It then locks the looked-up parameters and writes the
 * enabled values on a worker thread. All checks run before the first write, so a rejected request
 * leaves every parameter untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvoTra.COM.Client;

namespace ElvoTra.COM.Sequencer
{
	public class AnalyzerPolarizerStateSetter : IAnalyzerPolarizerStateSetter
	{
		/// <summary>
		/// Kept for the life of the object; SetState uses it to lock the parameter list while the
		/// writes run.
		/// </summary>
		private readonly IWITecControlParameterLocker parameterLocker;
		/// <summary>
		/// Each parameter field below is null when its lookup failed at construction. Code touches
		/// one only after the matching check has proved it non-null for the enabled setting.
		/// </summary>
		private readonly ICOMBoolParameter analyzerCouplerCOM;
		private readonly ICOMFloatParameter analyzerCOM;
		private readonly ICOMBoolParameter analyzerPolarizerMovingSynchronCOM;
		/// <summary>
		/// Read only during the checks, and not part of the list that getParameters builds for
		/// locking.
		/// </summary>
		private readonly ICOMBoolParameter isPolarizerSelectedCOM;
		/// <summary>
		/// Read during the checks to decide which polarizer settings are allowed; it is also locked
		/// but never written.
		/// </summary>
		private readonly ICOMBoolParameter polarizerIsLambda4CoupledCOM;
		private readonly ICOMFloatParameter analyzerPolarizerAngleDifferenceCOM;
		private readonly ICOMFloatParameter polarizerCOM;
		private readonly ICOMEnumParameter polarizerLambda4ModeCOM;

		public AnalyzerPolarizerStateSetter(IWITecControlParameters aParameterGetter, IWITecControlParameterLocker aParameterLocker)
		{
			parameterLocker = aParameterLocker;

			// All eight lookups share this prefix. A missing parameter yields null instead of an
			// exception, so construction succeeds when some parameters are absent.
			string comPath = "MultiComm|MicroscopeControl|OpticControl|";
			analyzerCouplerCOM = getBoolParameterOrNull(aParameterGetter, comPath + "AnalyzerCoupler");
			analyzerCOM = getFloatParameterOrNull(aParameterGetter, comPath + "Analyzer");
			analyzerPolarizerMovingSynchronCOM = getBoolParameterOrNull(aParameterGetter, comPath + "AnalyzerPolarizerMovingSynchron");
			isPolarizerSelectedCOM = getBoolParameterOrNull(aParameterGetter, comPath + "Selected|IsPolarizerSelected");
			polarizerIsLambda4CoupledCOM = getBoolParameterOrNull(aParameterGetter, comPath + "Selected|PolarizerIsLambda4Coupled");
			analyzerPolarizerAngleDifferenceCOM = getFloatParameterOrNull(aParameterGetter, comPath + "AnalyzerPolarizerAngleDifference");
			polarizerCOM = getFloatParameterOrNull(aParameterGetter, comPath + "Selected|Polarizer");
			polarizerLambda4ModeCOM = getEnumParameterOrNull(aParameterGetter, comPath + "Selected|PolarizerLambda4Mode");
		}

		public async Task SetState(AnalyzerPolarizerSeriesSettings aSettings)
		{
			// With no Use flag set, the call completes without checking, locking or writing
			// anything.
			if (!isAnythingSet(aSettings))
			{
				return;
			}

			// Throws COMParametersUnavailableException for the first enabled setting that cannot
			// be applied, in the order that throwIfUsedParameterNotAvailable checks them.
			throwIfUsedParameterNotAvailable(aSettings);
			List<ICOMParameter> parameters = getParameters();
			// The await sits inside the using block, so the lock is disposed only after the writes
			// finish or throw.
			using (parameterLocker.LockParameters(parameters))
			{
				// The writes run on the thread pool; ConfigureAwait(false) lets the method resume
				// without returning to the caller's context.
				await Task.Run(() => setSettings(aSettings)).ConfigureAwait(false);
			}
		}

		private bool isAnythingSet(AnalyzerPolarizerSeriesSettings aSettings)
		{
			return aSettings.UseIsAnalyserCoupled ||
					aSettings.UseAnalyzerAngle ||
					aSettings.UseIsSynchronizeAnalyserPolarizer ||
					aSettings.UseSynchronizationAngle ||
					aSettings.UsePolarizerAngle ||
					aSettings.UseLambdaFourMode;
		}

		/// <summary>
		/// Each write is guarded by its Use flag. With all flags on, the order is: angle
		/// difference, synchronous-move flag, coupler, analyzer angle, polarizer angle, lambda/4
		/// mode, then lambda/4 mode again through setLambdaFourMode.
		/// </summary>
		private void setSettings(AnalyzerPolarizerSeriesSettings aSettings)
		{
			setSynchronizationAngle(aSettings); //has to happen before setSynchronizeAnalyzerPolarizer() and before setLambdaFourMode()!
			setSynchronizeAnalyzerPolarizer(aSettings);
			if (aSettings.UseIsAnalyserCoupled)
			{
				analyzerCouplerCOM.SetValue(aSettings.IsAnalyserCoupled);
			}
			if (aSettings.UseAnalyzerAngle)
			{
				analyzerCOM.SetValue(aSettings.AnalyserAngle);
			}
			if (aSettings.UsePolarizerAngle)
			{
				polarizerCOM.SetValue(aSettings.PolarizerAngle);
			}
			if (aSettings.UseLambdaFourMode)
			{
				polarizerLambda4ModeCOM.SetValue(aSettings.LambdaFourMode);
			}
			setLambdaFourMode(aSettings); //has to happen after setSynchronizeAnalyzerPolarizer() and after setSynchronizationAngle()!
		}

		private void setSynchronizationAngle(AnalyzerPolarizerSeriesSettings aSettings)
		{
			if (!aSettings.UseSynchronizationAngle)
			{
				return;
			}
			analyzerPolarizerAngleDifferenceCOM.SetValue(aSettings.SynchronizationAngle);
		}

		private void setSynchronizeAnalyzerPolarizer(AnalyzerPolarizerSeriesSettings aSettings)
		{
			if (!aSettings.UseIsSynchronizeAnalyserPolarizer)
			{
				return;
			}

			analyzerPolarizerMovingSynchronCOM.SetValue(aSettings.IsSynchronizeAnalyzerPolarizer);
		}

		private void setLambdaFourMode(AnalyzerPolarizerSeriesSettings aSettings)
		{
			if (!aSettings.UseLambdaFourMode)
			{
				return;
			}
			polarizerLambda4ModeCOM.SetValue(aSettings.LambdaFourMode);
		}

		private void throwIfUsedParameterNotAvailable(AnalyzerPolarizerSeriesSettings aSettings)
		{
			// Every message is built as prefix, item name, newline, then reason, e.g. "Can't
			// change the state of Polarizer Angle." followed by the reason line.
			string cantChangeStateMsg = "Can't change the state of";
			string comParameterNotAvailableMsg = "Reason: COM Parameter is not available!";
			throwIfAnalyzerCoupledNotAvailable(aSettings, cantChangeStateMsg, comParameterNotAvailableMsg);
			throwIfAnalyzerAngleNotAvailable(aSettings, cantChangeStateMsg, comParameterNotAvailableMsg);
			throwIfAnalyzerPolarizerMovingSynchronNotAvailable(aSettings, cantChangeStateMsg, comParameterNotAvailableMsg);
			throwIfSynchronizationAngleNotAvailable(aSettings, cantChangeStateMsg, comParameterNotAvailableMsg);
			throwIfPolarizerAngleNotAvailable(aSettings, cantChangeStateMsg, comParameterNotAvailableMsg);
			throwIfLambda4ModeNotAvailable(aSettings, cantChangeStateMsg, comParameterNotAvailableMsg);
		}

		/// <summary>
		/// The coupler and analyzer angle checks only need their own parameter and do not depend on
		/// polarizer selection or coupling.
		/// </summary>
		private void throwIfAnalyzerCoupledNotAvailable(AnalyzerPolarizerSeriesSettings aSettings, string aCantChangeStateMsg, string aComParameterNotAvailableMsg)
		{
			bool analyzerCoupledIsNotAvailable = analyzerCouplerCOM == null;
			if (aSettings.UseIsAnalyserCoupled && analyzerCoupledIsNotAvailable)
			{
				throw new COMParametersUnavailableException(aCantChangeStateMsg + " Analyzer Coupler.\n" + aComParameterNotAvailableMsg);
			}
		}

		private void throwIfAnalyzerAngleNotAvailable(AnalyzerPolarizerSeriesSettings aSettings, string aCantChangeStateMsg, string aComParameterNotAvailableMsg)
		{
			bool analyzerAngleIsNotAvailable = analyzerCOM == null;
			if (aSettings.UseAnalyzerAngle && analyzerAngleIsNotAvailable)
			{
				throw new COMParametersUnavailableException(aCantChangeStateMsg + " Analyser Angle.\n" + aComParameterNotAvailableMsg);
			}
		}

		private void throwIfAnalyzerPolarizerMovingSynchronNotAvailable(AnalyzerPolarizerSeriesSettings aSettings, string aCantChangeStateMsg, string aComParameterNotAvailableMsg)
		{
			if (!aSettings.UseIsSynchronizeAnalyserPolarizer)
			{
				return;
			}

			// Allowed only when the flag parameter exists, the selection parameter exists and
			// reads true, and the coupling parameter exists and reads false. A missing coupling
			// parameter or a true reading rejects the request.
			bool analyzerPolarizerMovingSynchronAvailableAndSelected = analyzerPolarizerMovingSynchronCOM != null && isPolarizerSelectedCOM != null && isPolarizerSelectedCOM.GetValue();
			bool polarizerIsLambda4CoupledNotAvailable = polarizerIsLambda4CoupledCOM == null;
			bool lambda4NotActive = polarizerIsLambda4CoupledNotAvailable || polarizerIsLambda4CoupledCOM.GetValue();
			bool invalid = !analyzerPolarizerMovingSynchronAvailableAndSelected || lambda4NotActive;
			if (invalid)
			{
				throw new COMParametersUnavailableException(aCantChangeStateMsg + " Synchronize Analyser and Polarizer.\n" + aComParameterNotAvailableMsg);
			}
		}

		private void throwIfSynchronizationAngleNotAvailable(AnalyzerPolarizerSeriesSettings aSettings, string aCantChangeStateMsg, string aComParameterNotAvailableMsg)
		{
			if (!aSettings.UseSynchronizationAngle)
			{
				return;
			}

			// Same rule as the synchronous-move check: it needs the angle difference parameter and
			// a true polarizer selection, and the coupling parameter must exist and read false.
			bool polarizerAngleAvailableForSynchronization = analyzerPolarizerAngleDifferenceCOM != null && isPolarizerSelectedCOM != null && isPolarizerSelectedCOM.GetValue();
			bool polarizerIsLambda4CoupledNotAvailable = polarizerIsLambda4CoupledCOM == null;
			bool lambda4NotActive = polarizerIsLambda4CoupledNotAvailable || polarizerIsLambda4CoupledCOM.GetValue();
			bool invalid = !polarizerAngleAvailableForSynchronization || lambda4NotActive;
			if (invalid)
			{
				throw new COMParametersUnavailableException(aCantChangeStateMsg + " Synchronization Angle.\n" + aComParameterNotAvailableMsg);
			}
		}

		private void throwIfPolarizerAngleNotAvailable(AnalyzerPolarizerSeriesSettings aSettings, string aCantChangeStateMsg, string aComParameterNotAvailableMsg)
		{
			if (!aSettings.UsePolarizerAngle)
			{
				return;
			}

			// Needs the polarizer angle parameter and a true selection. The request is rejected
			// only when the coupling parameter exists and reads true, so a missing coupling
			// parameter is accepted here. Example: selection true and coupling true give
			// lambda4Active true, and the check throws for Polarizer Angle.
			bool polarizerAngleAvailable = polarizerCOM != null && isPolarizerSelectedCOM != null && isPolarizerSelectedCOM.GetValue();
			bool polarizerIsLambda4CoupledNotAvailable = polarizerIsLambda4CoupledCOM == null;
			bool lambda4Active = !polarizerIsLambda4CoupledNotAvailable && polarizerIsLambda4CoupledCOM.GetValue();
			bool invalid = !polarizerAngleAvailable || lambda4Active;
			if (invalid)
			{
				throw new COMParametersUnavailableException(aCantChangeStateMsg + " Polarizer Angle.\n" + aComParameterNotAvailableMsg);
			}
		}

		private void throwIfLambda4ModeNotAvailable(AnalyzerPolarizerSeriesSettings aSettings, string aCantChangeStateMsg, string aComParameterNotAvailableMsg)
		{
			if (!aSettings.UseLambdaFourMode)
			{
				return;
			}

			// The reverse of the synchronization checks: besides the mode parameter and a true
			// selection, lambda/4 mode needs the coupling parameter to exist and read true.
			bool polarizerLambda4AvailableAndSelected = polarizerLambda4ModeCOM != null && isPolarizerSelectedCOM != null && isPolarizerSelectedCOM.GetValue();

			bool polarizerIsLambda4CoupledNotAvailable = polarizerIsLambda4CoupledCOM == null;
			bool lambda4NotActive = polarizerIsLambda4CoupledNotAvailable || !polarizerIsLambda4CoupledCOM.GetValue();
			bool invalid = !polarizerLambda4AvailableAndSelected || lambda4NotActive;
			if (invalid)
			{
				throw new COMParametersUnavailableException(aCantChangeStateMsg + " Lambda/4 Mode.\n" + aComParameterNotAvailableMsg);
			}
		}

		private List<ICOMParameter> getParameters()
		{
			// Up to seven parameters, with the missing ones filtered out; the selection parameter
			// is not among them.
			return (new List<ICOMParameter> { analyzerCouplerCOM, analyzerCOM, analyzerPolarizerMovingSynchronCOM, analyzerPolarizerAngleDifferenceCOM, polarizerCOM, polarizerLambda4ModeCOM, polarizerIsLambda4CoupledCOM }).Where(x => x != null).ToList();
		}

		/// <summary>
		/// This helper and the two below turn only COMParameterNotAvailableException into null; any
		/// other failure from the getter propagates out of the constructor.
		/// </summary>
		private static ICOMBoolParameter getBoolParameterOrNull(IWITecControlParameters aParameterGetter, string aParameter)
		{
			try
			{
				return aParameterGetter.GetBoolParameter(aParameter);
			}
			catch (COMParameterNotAvailableException)
			{
				return null;
			}
		}

		private static ICOMFloatParameter getFloatParameterOrNull(IWITecControlParameters aParameterGetter, string aParameter)
		{
			try
			{
				return aParameterGetter.GetFloatParameter(aParameter);
			}
			catch (COMParameterNotAvailableException)
			{
				return null;
			}
		}

		private static ICOMEnumParameter getEnumParameterOrNull(IWITecControlParameters aParameterGetter, string aParameter)
		{
			try
			{
				return aParameterGetter.GetEnumParameter(aParameter);
			}
			catch (COMParameterNotAvailableException)
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Thrown by the checks before any parameter is written; the message names the setting that
	/// could not be applied.
	/// </summary>
	public class COMParametersUnavailableException : Exception
	{
		public COMParametersUnavailableException(string message) : base(message)
		{
		}
	}
}
