/*
 * Runs a laser power series on the instrument: the constructor resolves the series' COM parameter
 * handles once, and each Run locks them, optionally writes the caller's settings, then fires the
 * start trigger and waits for the sequencer's result. The lock is held for the whole run, so the
 * values are written and the series executed under one lock; setSettings and getParameters only
 * serve Run.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.COM.Client;

namespace ElvoTra.COM.Sequencer.LaserPowerSeries
{
    public class LaserPowerSeries : ILaserPowerSeries
    {
        private readonly IActiveSequencer activeSequencer;
        private readonly IWITecControlParameterLocker parameterLocker;

        /// <summary>
        /// Handles resolved by path in the constructor and reused for every run; the two spectrum
        /// acquisition values live under the series' SpectrumAcquisition branch rather than the
        /// LaserPowerSeries branch.
        /// </summary>
        private readonly ICOMIntParameter numberOfValuesCOM;
        private readonly ICOMFloatParameter startLaserPowerCOM;
        private readonly ICOMFloatParameter stopLaserPowerCOM;
        private readonly ICOMBoolParameter forwardAndBackwardCOM;
        private readonly ICOMBoolParameter keepDoseConstantCOM;
        private readonly ICOMIntParameter accumulationsCOM;
        private readonly ICOMFloatParameter integrationTimeCOM;
        private readonly ICOMTriggerParameter startSeriesCOM;

        public LaserPowerSeries(IActiveSequencer aActiveSequencer, IWITecControlParameters aComParameters, IWITecControlParameterLocker aParameterLocker)
        {
            activeSequencer = aActiveSequencer;
            parameterLocker = aParameterLocker;

            numberOfValuesCOM = aComParameters.GetIntParameter("UserParameters|SequencerTimeSeriesSlow|LaserPowerSeries|NumberOfLaserPowerValues");
            startLaserPowerCOM = aComParameters.GetFloatParameter("UserParameters|SequencerTimeSeriesSlow|LaserPowerSeries|StartLaserPower");
            stopLaserPowerCOM = aComParameters.GetFloatParameter("UserParameters|SequencerTimeSeriesSlow|LaserPowerSeries|StopLaserPower");
            forwardAndBackwardCOM = aComParameters.GetBoolParameter("UserParameters|SequencerTimeSeriesSlow|LaserPowerSeries|ForwardAndBackward");
            keepDoseConstantCOM = aComParameters.GetBoolParameter("UserParameters|SequencerTimeSeriesSlow|LaserPowerSeries|KeepDoseConstant ");
            accumulationsCOM = aComParameters.GetIntParameter("UserParameters|SequencerTimeSeriesSlow|SpectrumAcquisition|Accumulations");
            integrationTimeCOM = aComParameters.GetFloatParameter("UserParameters|SequencerTimeSeriesSlow|SpectrumAcquisition|IntegrationTime");
            startSeriesCOM = aComParameters.GetTriggerParameter("UserParameters|SequencerTimeSeriesSlow|LaserPowerSeries|StartLaserPowerSeries");
        }

        /// <summary>
        /// Order matters: the lock is taken first, the settings are written inside it, then the
        /// trigger is executed. The using block releases the lock on return and also when the
        /// awaited run throws or is cancelled.
        /// </summary>
        public async Task<SequencerExecutionResult> Run(LaserPowerSeriesSettings aSettings, CancellationToken ct)
        {
            List<ICOMParameter> parameterList = getParameters();
            using (parameterLocker.LockParameters(parameterList))
            {
                setSettings(aSettings);
                // The lock is already held here by this method, which is why the variant that does
                // not lock again is used.
                SequencerExecutionResult executionResult = await ExecuteSequencer.RunSequencerWithoutLock(startSeriesCOM, activeSequencer, ct);
                executionResult.SetIgnoreWarning(true);
                return executionResult;
            }
        }

        private void setSettings(LaserPowerSeriesSettings aSettings)
        {
            // With UseSettings false nothing is written, so the series runs with whatever values
            // the parameters currently hold.
            if (aSettings.UseSettings)
            {
                numberOfValuesCOM.SetValue(aSettings.NumberOfValues);
                startLaserPowerCOM.SetValue(aSettings.StartLaserPower);
                stopLaserPowerCOM.SetValue(aSettings.StopLaserPower);
                forwardAndBackwardCOM.SetValue(aSettings.IsForwardAndBackward);
                keepDoseConstantCOM.SetValue(aSettings.IsKeepDoseConstant);
                accumulationsCOM.SetValue(aSettings.Accumulations);
                integrationTimeCOM.SetValue(aSettings.IntegrationTime);
            }
        }

        /// <summary>
        /// The start trigger is included, so it is locked together with the values it consumes; a
        /// new list is built on every call.
        /// </summary>
        private List<ICOMParameter> getParameters()
        {
            return new List<ICOMParameter>
            {
                numberOfValuesCOM,
                startLaserPowerCOM,
                stopLaserPowerCOM,
                forwardAndBackwardCOM,
                keepDoseConstantCOM,
                accumulationsCOM,
                integrationTimeCOM,
                startSeriesCOM
            };
        }
    }
}
