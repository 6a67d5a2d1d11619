using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.COM.Client;

namespace ElvoTra.COM.Sequencer.SlowTimeSeries
{
    public class SlowTimeSeries : ISlowTimeSeries
    {
        /// <summary>
        /// These are the raw int values written into the two enum parameters on every run.
        /// </summary>
        private const int measurementModeAsFastAsPossible = 2;
        private const int subSequencerNone = 0;
        /// <summary>
        /// Supplies the parameter lookup, the parameter locker and the dependencies that the
        /// sequencer run receives.
        /// </summary>
        private readonly ExecuteSequencerDependencies hardware;

        private readonly ICOMIntParameter amountOfMeasurementsParameter;
        private readonly ICOMEnumParameter measurementModeParameter;
        private readonly ICOMEnumParameter subSequencerNameParameter;
        private readonly ICOMIntParameter accumulationsParameter;
        private readonly ICOMFloatParameter integrationTimeParameter;

        public SlowTimeSeries(ExecuteSequencerDependencies aHardware)
        {
            hardware = aHardware;
            var parameters = aHardware.ElvoTraControlParameters;
            amountOfMeasurementsParameter = parameters.GetIntParameter("UserParameters|SequencerTimeSeriesSlow|AmountOfMeasurements");
            measurementModeParameter = parameters.GetEnumParameter("UserParameters|SequencerTimeSeriesSlow|MeasurementMode");
            subSequencerNameParameter = parameters.GetEnumParameter("UserParameters|SequencerTimeSeriesSlow|SubSequence|SubSequencerName");
            accumulationsParameter = parameters.GetIntParameter("UserParameters|SequencerTimeSeriesSlow|SpectrumAcquisition|Accumulations");
            integrationTimeParameter = parameters.GetFloatParameter("UserParameters|SequencerTimeSeriesSlow|SpectrumAcquisition|IntegrationTime");
        }


        public Task<SequencerExecutionResult> RunSlowTimeSeries(SlowTimeSeriesSettings aSettings, CancellationToken ct)
        {
            return runSlowTimeSeries(ct, aSettings);
        }

        public Task<SequencerExecutionResult> RunSlowTimeSeries(CancellationToken ct)
        {
            return runSlowTimeSeries(ct);
        }

        private async Task<SequencerExecutionResult> runSlowTimeSeries(CancellationToken ct, SlowTimeSeriesSettings aSettings = null)
        {
            var parameters = getParameters();
            // Both enum parameters are in the locked list, so the forced values below are written
            // under the same lock as the run.
            using (hardware.ElvoTraControlParameterLocker.LockParameters(parameters))
            {
                // This is written on every run, with or without settings, which overrides any mode
                // or sub-sequence chosen in the control. This method does not restore the previous
                // values afterwards.
                measurementModeParameter.SetValue(measurementModeAsFastAsPossible);
                subSequencerNameParameter.SetValue(subSequencerNone);
                // Null settings keep the control's current measurement count, accumulations and
                // integration time.
                setSettings(aSettings);

                // This is awaited inside the using block, so the lock spans the whole run.
                var executionResult = await ExecuteSequencer.RunSequencerWithLock("UserParameters|SequencerTimeSeriesSlow|Start", hardware, ct);
                executionResult.SetIgnoreWarning(true);
                return executionResult;
            }
        }

        private void setSettings(SlowTimeSeriesSettings aSettings)
        {
            if (aSettings != null)
            {
                amountOfMeasurementsParameter.SetValue(aSettings.NumberOfValues);
                accumulationsParameter.SetValue(aSettings.Accumulations);
                integrationTimeParameter.SetValue(aSettings.IntegrationTime);
            }
        }

        private List<ICOMParameter> getParameters()
        {
            // Builds a new list on each call, holding every parameter that runSlowTimeSeries
            // writes, including both enum parameters.
            return new List<ICOMParameter> { amountOfMeasurementsParameter , measurementModeParameter , subSequencerNameParameter , accumulationsParameter , integrationTimeParameter };
        }
    }




    public class SlowTimeSeriesDummy : ISlowTimeSeries
    {
        private readonly IActiveSequencer activeSequencer;

        public SlowTimeSeriesDummy(IActiveSequencer aActiveSequencer)
        {
            activeSequencer = aActiveSequencer;
        }

        public async Task<SequencerExecutionResult> RunSlowTimeSeries(SlowTimeSeriesSettings aSlowTimeSeriesSettings, CancellationToken ct)
        {
            // The settings argument is ignored, so both overloads behave the same.
            return await DummySequenceRunner.RunDummySequence(activeSequencer, 1000, ct);
        }

        public async Task<SequencerExecutionResult> RunSlowTimeSeries(CancellationToken ct)
        {
            return await DummySequenceRunner.RunDummySequence(activeSequencer, 1000, ct);
        }
    }

    public class AnalyzerSeriesDummy : IAnalyzerSeries
    {
        private readonly IActiveSequencer activeSequencer;

        public AnalyzerSeriesDummy(IActiveSequencer aActiveSequencer)
        {
            activeSequencer = aActiveSequencer;
        }

        public async Task<SequencerExecutionResult> RunAnalyzerSeries(SlowTimeSeriesSettings aSlowTimeSeriesSettings, CancellationToken ct)
        {
            // Ignores the settings and waits through DummySequenceRunner like the overload below.
            return await DummySequenceRunner.RunDummySequence(activeSequencer, 1000, ct);
        }

        public async Task<SequencerExecutionResult> RunAnalyzerSeries(CancellationToken ct)
        {
            return await DummySequenceRunner.RunDummySequence(activeSequencer, 1000, ct);
        }
    }

    public class PolarizerSeriesDummy : IPolarizerSeries
    {
        private readonly IActiveSequencer activeSequencer;

        public PolarizerSeriesDummy(IActiveSequencer aActiveSequencer)
        {
            activeSequencer = aActiveSequencer;
        }

        public async Task<SequencerExecutionResult> RunPolarizerSeries(SlowTimeSeriesSettings aSlowTimeSeriesSettings, CancellationToken ct)
        {
            // Ignores the settings and waits through DummySequenceRunner like the overload below.
            return await DummySequenceRunner.RunDummySequence(activeSequencer, 1000, ct);
        }

        public async Task<SequencerExecutionResult> RunPolarizerSeries(CancellationToken ct)
        {
            return await DummySequenceRunner.RunDummySequence(activeSequencer, 1000, ct);
        }
    }

    /// <summary>
    /// Immutable settings shared by the slow, analyzer and polarizer series. NumberOfValues goes to
    /// the measurement count or to the analyzer or polarizer value count, depending on which series
    /// runs.
    /// </summary>
    public class SlowTimeSeriesSettings
    {
        public SlowTimeSeriesSettings(int aNumberOfValues, int aAccumulations, double aIntegrationTime)
        {
           NumberOfValues = aNumberOfValues;
            Accumulations = aAccumulations;
            IntegrationTime = aIntegrationTime;
        }

        public int NumberOfValues { get; }

        public int Accumulations { get; }

        public double IntegrationTime { get; }
    }
}
