/*
 * Runs the analyzer series of the slow time series. The constructor resolves three parameter
 * handles from the dependencies. Both public overloads lead to one private method, which locks
 * those parameters, writes the settings when given, starts the sequence by its trigger path and
 * marks the result to ignore warnings. The overload without settings runs with whatever values the
 * control currently holds.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.COM.Client;

namespace ElvoTra.COM.Sequencer.SlowTimeSeries
{
    public class AnalyzerSeries : IAnalyzerSeries
    {
        private readonly ExecuteSequencerDependencies dependencies;

        private readonly ICOMFloatParameter integrationTimeCOM;
        private readonly ICOMIntParameter accumulationsCOM;
        private readonly ICOMIntParameter numberOfAnalyzerValuesCOM;

        public AnalyzerSeries(ExecuteSequencerDependencies aDependencies)
        {
            dependencies = aDependencies;
            var parameters = aDependencies.ElvoTraControlParameters;
            numberOfAnalyzerValuesCOM = parameters.GetIntParameter("UserParameters|SequencerTimeSeriesSlow|AnalyzerSeries|NumberOfAnalyzerValues");
            accumulationsCOM = parameters.GetIntParameter("UserParameters|SequencerTimeSeriesSlow|SpectrumAcquisition|Accumulations");
            integrationTimeCOM = parameters.GetFloatParameter("UserParameters|SequencerTimeSeriesSlow|SpectrumAcquisition|IntegrationTime");
        }

        public Task<SequencerExecutionResult> RunAnalyzerSeries(SlowTimeSeriesSettings aSettings, CancellationToken ct)
        {
            return runAnalyzerSeries(ct, aSettings);
        }

        public Task<SequencerExecutionResult> RunAnalyzerSeries(CancellationToken ct)
        {
            return runAnalyzerSeries(ct);
        }

        /// <summary>
        /// The settings come last and default to null, so both public overloads can share this one
        /// body.
        /// </summary>
        private async Task<SequencerExecutionResult> runAnalyzerSeries(CancellationToken ct, SlowTimeSeriesSettings aSettingsOrNull = null)
        {
            var parameters = new List<ICOMParameter>
            {
                numberOfAnalyzerValuesCOM,
                accumulationsCOM,
                integrationTimeCOM
            };
            // The lock covers the writes and the whole awaited run. It is released on return,
            // exception or cancellation.
            using (dependencies.ElvoTraControlParameterLocker.LockParameters(parameters))
            {
                // Null settings leave all three locked parameters at their current values.
                if (aSettingsOrNull != null)
                {
                    numberOfAnalyzerValuesCOM.SetValue(aSettingsOrNull.NumberOfValues);
                    accumulationsCOM.SetValue(aSettingsOrNull.Accumulations);
                    integrationTimeCOM.SetValue(aSettingsOrNull.IntegrationTime);
                }

                // Passes the start trigger as a path string together with the dependencies to
                // ExecuteSequencer's with-lock variant.
                var executionResult = await ExecuteSequencer.RunSequencerWithLock("UserParameters|SequencerTimeSeriesSlow|AnalyzerSeries|StartAnalyzerSeries", dependencies, ct);
                executionResult.SetIgnoreWarning(true);
                return executionResult;
            }
        }
    }
}
