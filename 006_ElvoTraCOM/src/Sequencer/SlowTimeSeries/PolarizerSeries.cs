/*
 * Runs the polarizer series of the slow time series. The constructor resolves the polarizer value
 * count plus the shared accumulation and integration-time parameters. Each public overload calls
 * one private method, which locks these three parameters, writes settings if provided, starts the
 * sequence by its trigger path and marks the result to ignore warnings. Running without settings
 * uses the values already set in the control.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.COM.Client;

namespace ElvoTra.COM.Sequencer.SlowTimeSeries
{
    public class PolarizerSeries : IPolarizerSeries
    {
        private readonly ExecuteSequencerDependencies dependencies;

        private readonly ICOMFloatParameter integrationTimeCOM;
        private readonly ICOMIntParameter accumulationsCOM;
        private readonly ICOMIntParameter numberOfPolarizerValuesCOM;

        public PolarizerSeries(ExecuteSequencerDependencies aDependencies)
        {
            dependencies = aDependencies;
            var parameters = aDependencies.ElvoTraControlParameters;
            numberOfPolarizerValuesCOM = parameters.GetIntParameter("UserParameters|SequencerTimeSeriesSlow|PolarizerSeries|NumberOfPolarizerValues");
            accumulationsCOM = parameters.GetIntParameter("UserParameters|SequencerTimeSeriesSlow|SpectrumAcquisition|Accumulations");
            integrationTimeCOM = parameters.GetFloatParameter("UserParameters|SequencerTimeSeriesSlow|SpectrumAcquisition|IntegrationTime");
        }

        public Task<SequencerExecutionResult> RunPolarizerSeries(SlowTimeSeriesSettings aSettings, CancellationToken ct)
        {
            return runPolarizerSeries(ct, aSettings);
        }

        public Task<SequencerExecutionResult> RunPolarizerSeries(CancellationToken ct)
        {
            return runPolarizerSeries(ct);
        }

        /// <summary>
        /// The settings default to null, so the overload without settings reaches the same code and
        /// skips only the writes.
        /// </summary>
        private async Task<SequencerExecutionResult> runPolarizerSeries(CancellationToken ct, SlowTimeSeriesSettings aSettingsOrNull = null)
        {
            var parameters = new List<ICOMParameter>
            {
                numberOfPolarizerValuesCOM,
                accumulationsCOM,
                integrationTimeCOM
            };
            // The using block keeps the lock over both the writes and the awaited run, and
            // releases it on any exit path.
            using (dependencies.ElvoTraControlParameterLocker.LockParameters(parameters))
            {
                // Without settings, the value count, accumulations and integration time keep their
                // current values.
                if (aSettingsOrNull != null)
                {
                    numberOfPolarizerValuesCOM.SetValue(aSettingsOrNull.NumberOfValues);
                    accumulationsCOM.SetValue(aSettingsOrNull.Accumulations);
                    integrationTimeCOM.SetValue(aSettingsOrNull.IntegrationTime);
                }

                // The trigger is given as a path string and resolved inside ExecuteSequencer from
                // the dependencies.
                var executionResult = await ExecuteSequencer.RunSequencerWithLock("UserParameters|SequencerTimeSeriesSlow|PolarizerSeries|StartPolarizerSeries", dependencies, ct);
                executionResult.SetIgnoreWarning(true);
                return executionResult;
            }
        }
    }
}
