/*
 * Works out once, at construction, which hardware parts and measurement sequences the connected
 * control offers, and keeps one flag per feature that the interface getters return. Each check
 * fetches a parameter by its path and counts it as present unless fetching throws
 * COMParameterNotAvailableException. Some flags need several parameters, and some reuse flags set
 * earlier in initialize, so the order of assignments there matters. The flags are never re-read,
 * so later changes on the control side are not seen by this object.
 */
using System;
using ElvoTra.COM.Client;

namespace ElvoTra.COM
{
	public class ElvoTraControlAvailableComponents : IWITecControlComponents
	{
		#region Attributes


		private readonly IWITecControlParameters parameters;


		private bool scanTableAvailable;
		private bool samplePositionerAvailable;
		private bool zStepperAvailable;
		private bool imageScanAvailable;
		private bool singleSpectrumAvailable;
		private bool autofocusAvailable;
		private bool largeAreaScanAvailable;
		private bool lineScanAvailable;
		private bool slowTimeSeriesAvailable;
		private bool laserPowerSeriesAvailable;
		private bool analyzerSeriesAvailable;
		private bool polarizerSeriesAvailable;
		private bool isFastTimeSeriesAvailable;


		#endregion


		#region Construction


		public ElvoTraControlAvailableComponents(IWITecControlParameters aParameters)
		{			
			parameters = aParameters;

			// Runs after the parameters are stored, because every check in initialize reads them
			// through isParameterAvailable.
			initialize();
		}


		#endregion


		#region Interface: IWITecControlComponents


		bool IWITecControlComponents.IsScanTableAvailable()
		{
			return scanTableAvailable;
		}

		bool IWITecControlComponents.IsSamplePositionerAvailable()
		{
			return samplePositionerAvailable;
		}

		bool IWITecControlComponents.IsZStepperAvailable()
		{
			return zStepperAvailable;
		}

		bool IWITecControlComponents.IsImageScanAvailable()
		{
			return imageScanAvailable;
		}

		bool IWITecControlComponents.IsSingleSpectrumAvailable()
		{
			return singleSpectrumAvailable;
		}

		bool IWITecControlComponents.IsAutofocusAvailable()
		{
			return autofocusAvailable;
		}

		bool IWITecControlComponents.IsLargeAreaScanAvailable()
		{
			return largeAreaScanAvailable;
		}

		bool IWITecControlComponents.IsLineScanAvailable()
		{
			return lineScanAvailable;
		}

		bool IWITecControlComponents.IsSlowTimeSeriesAvailable()
		{
			return slowTimeSeriesAvailable;
		}

		bool IWITecControlComponents.IsAnalyzerSeriesAvailable()
		{
			return analyzerSeriesAvailable;
		}

		bool IWITecControlComponents.IsPolarizerSeriesAvailable()
		{
			return polarizerSeriesAvailable;
		}

		bool IWITecControlComponents.IsLaserPowerSeriesAvailable()
		{
			return laserPowerSeriesAvailable;
		}

		bool IWITecControlComponents.IsFastTimeSeriesAvailable()
		{
			return isFastTimeSeriesAvailable;
		}


		#endregion


		#region Methods


		private void initialize()
		{
			// The scan table needs more than its parameters being present; see
			// isScanTableAvailable for the position feedback check.
			scanTableAvailable = isScanTableAvailable();

			samplePositionerAvailable = isParameterAvailable(x => x.GetTriggerParameter("UserParameters|SamplePositioning|SetZeroXY"));
			// Both the maximum travel value and the reset trigger must exist; if either is missing
			// the Z stepper counts as absent.
			zStepperAvailable = isParameterAvailable(x => x.GetFloatParameter("UserParameters|HardwareConstraints|MaximumZStepperTravel")) && isParameterAvailable(x => x.GetTriggerParameter("UserParameters|ScanTable|ResetSWZCounter"));

			imageScanAvailable = isParameterAvailable(x => x.GetTriggerParameter("UserParameters|SequencerScanImage|Start"));
			singleSpectrumAvailable = isParameterAvailable(x => x.GetTriggerParameter("UserParameters|SequencerSingleSpectrum|Start"));
			autofocusAvailable = isParameterAvailable(x => x.GetTriggerParameter("UserParameters|SequencerAutoFocus|Start"));
			// Reuses samplePositionerAvailable, so it must stay below the line that sets it; moved
			// above, it would read the default false.
			largeAreaScanAvailable = isParameterAvailable(x => x.GetTriggerParameter("UserParameters|SequencerLargeScaleImaging|Start")) && samplePositionerAvailable;
			// Likewise depends on singleSpectrumAvailable being set a few lines earlier.
			lineScanAvailable = isParameterAvailable(x => x.GetTriggerParameter("UserParameters|SequencerScanLine|Start")) && singleSpectrumAvailable;
			slowTimeSeriesAvailable = isParameterAvailable(x => x.GetTriggerParameter("UserParameters|SequencerTimeSeriesSlow|Start"));
			// These three series are checked on their own paths and do not depend on
			// slowTimeSeriesAvailable.
			analyzerSeriesAvailable = isParameterAvailable(x => x.GetTriggerParameter("UserParameters|SequencerTimeSeriesSlow|AnalyzerSeries|StartAnalyzerSeries"));
			polarizerSeriesAvailable = isParameterAvailable(x => x.GetTriggerParameter("UserParameters|SequencerTimeSeriesSlow|PolarizerSeries|StartPolarizerSeries"));
			laserPowerSeriesAvailable = isParameterAvailable(x => x.GetTriggerParameter("UserParameters|SequencerTimeSeriesSlow|LaserPowerSeries|StartLaserPowerSeries"));
			
			isFastTimeSeriesAvailable = isParameterAvailable(x => x.GetTriggerParameter("UserParameters|SequencerTimeSeriesFast|Start"));			
		}		

		private bool isScanTableAvailable()
		{
			// The && chain stops early, so the feedback value is only read after both parameters
			// are known to exist. It cannot throw for a missing parameter here, and a feedback
			// value of false still makes the scan table unavailable.
			return isParameterAvailable(x => x.GetFloatParameter("UserParameters|ScanTable|PositionX")) && isParameterAvailable(x => x.GetBoolParameter("UserParameters|HardwareConstraints|ScanTableHasPositionFeedback")) && parameters.GetBoolParameter("UserParameters|HardwareConstraints|ScanTableHasPositionFeedback").GetValue();
		}

		/// <summary>
		/// Only whether the action throws matters; anything it fetches is discarded. Exceptions
		/// other than COMParameterNotAvailableException pass through to the caller.
		/// </summary>
		private bool isParameterAvailable(Action<IWITecControlParameters> getParameterAction)
		{
			try
			{
				getParameterAction(parameters);
				return true;
			}
			catch (COMParameterNotAvailableException)
			{
				return false;
			}
		}


		#endregion
	}
}
