/*
 * Runs a line scan through the instrument's ScanLine sequencer. The twelve parameter handles are
 * resolved once in the constructor; each run locks all of them, writes the given settings when
 * there are any, and then starts the sequencer through ExecuteSequencer by the Start parameter's
 * path. Both public RunLineScan overloads end in the same private runLineScan, which differs only
 * in whether settings are written.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.COM.Client;

namespace ElvoTra.COM.Sequencer.LineScan
{
    public class LineScan : ILineScan
    {
        private readonly IActiveSequencer activeSequencer;
        private readonly IWITecControlParameters controlParameters;
        private readonly IWITecControlParameterLocker parameterLocker;

        private readonly ICOMEnumParameter lineScanModeParameter;
        private readonly ICOMIntParameter samplePointsParameter;
        private readonly ICOMFloatParameter startPointXParameter;
        private readonly ICOMFloatParameter startPointYParameter;
        private readonly ICOMFloatParameter startPointZParameter;
        private readonly ICOMFloatParameter endPointXParameter;
        private readonly ICOMFloatParameter endPointYParameter;
        private readonly ICOMFloatParameter endPointZParameter;
        private readonly ICOMBoolParameter doForceDistanceCurveParameter;
        private readonly ICOMBoolParameter doSingleSpectrumParameter;
        private readonly ICOMFloatParameter integrationTimeParameter;
        private readonly ICOMIntParameter numberOfAccumulationsParameter;

        /// <summary>
        /// The integration time and accumulation count come from the SingleSpectrum sequencer's
        /// branch, not the ScanLine branch, so a line scan also changes the values that branch
        /// holds.
        /// </summary>
        public LineScan(IActiveSequencer aActiveSequencer, IWITecControlParameters aComParameters, IWITecControlParameterLocker aParameterLocker)
        {
            activeSequencer = aActiveSequencer;
            controlParameters = aComParameters;
            parameterLocker = aParameterLocker;

            lineScanModeParameter = controlParameters.GetEnumParameter("UserParameters|SequencerScanLine|LineScanMode");
            samplePointsParameter = controlParameters.GetIntParameter("UserParameters|SequencerScanLine|SamplePoints");
            startPointXParameter = controlParameters.GetFloatParameter("UserParameters|SequencerScanLine|StartPoint|X");
            startPointYParameter = controlParameters.GetFloatParameter("UserParameters|SequencerScanLine|StartPoint|Y");
            startPointZParameter = controlParameters.GetFloatParameter("UserParameters|SequencerScanLine|StartPoint|Z");
            endPointXParameter = controlParameters.GetFloatParameter("UserParameters|SequencerScanLine|EndPoint|X");
            endPointYParameter = controlParameters.GetFloatParameter("UserParameters|SequencerScanLine|EndPoint|Y");
            endPointZParameter = controlParameters.GetFloatParameter("UserParameters|SequencerScanLine|EndPoint|Z");
            doForceDistanceCurveParameter = controlParameters.GetBoolParameter("UserParameters|SequencerScanLine|AtEveryPoint|DoForceDistanceCurve");
            doSingleSpectrumParameter = controlParameters.GetBoolParameter("UserParameters|SequencerScanLine|AtEveryPoint|DoSingleSpectrum");
            integrationTimeParameter = controlParameters.GetFloatParameter("UserParameters|SequencerSingleSpectrum|IntegrationTime");
            numberOfAccumulationsParameter = controlParameters.GetIntParameter("UserParameters|SequencerSingleSpectrum|NrOfAccumulations");
        }

        /// <summary>
        /// Writes the given settings before scanning; the other overload scans with the values the
        /// parameters already hold.
        /// </summary>
        public Task<SequencerExecutionResult> RunLineScan(LineScanSettings aSettings, CancellationToken ct)
        {
            return runLineScan(ct, aSettings);
        }

        public Task<SequencerExecutionResult> RunLineScan(CancellationToken ct)
        {
            return runLineScan(ct);
        }

        /// <summary>
        /// aSettingsOrNull defaults to null, which is how the parameterless overload skips writing
        /// any settings.
        /// </summary>
        private async Task<SequencerExecutionResult> runLineScan(CancellationToken ct, LineScanSettings aSettingsOrNull = null)
        {
            // The Start trigger is not in this list; it is addressed by path in the call below
            // together with the dependencies bundle.
            var parameterList = new List<ICOMParameter>
            {
                lineScanModeParameter,
                samplePointsParameter,
                startPointXParameter, startPointYParameter, startPointZParameter, endPointXParameter, endPointYParameter, endPointZParameter,
                doForceDistanceCurveParameter,
                doSingleSpectrumParameter, integrationTimeParameter, numberOfAccumulationsParameter
            };

            // Settings are written and the scan awaited while the lock is held; the using block
            // releases it on return, exception or cancellation.
            using (parameterLocker.LockParameters(parameterList))
            {
                setSettingsIfNotNull(aSettingsOrNull);
                
                // The same sequencer, parameter source and locker are handed on, so the start call
                // works with the same objects this class uses.
                var deps = new ExecuteSequencerDependencies(activeSequencer, controlParameters, parameterLocker);
                SequencerExecutionResult executionResult = await ExecuteSequencer.RunSequencerWithLock("UserParameters|SequencerScanLine|Start", deps, ct);
                executionResult.SetIgnoreWarning(true);
                return executionResult;
            }
        }

        private void setSettingsIfNotNull(LineScanSettings aSettingsOrNull)
        {
            // Null means nothing is written and the scan uses the current parameter values.
            if (aSettingsOrNull != null)
            {
                setLineScanMode(aSettingsOrNull.LineScanMode);
                samplePointsParameter.SetValue(aSettingsOrNull.NumberOfSamplePoints);
                startPointXParameter.SetValue(aSettingsOrNull.StartPoint.X);
                startPointYParameter.SetValue(aSettingsOrNull.StartPoint.Y);
                startPointZParameter.SetValue(aSettingsOrNull.StartPoint.Z);
                endPointXParameter.SetValue(aSettingsOrNull.EndPoint.X);
                endPointYParameter.SetValue(aSettingsOrNull.EndPoint.Y);
                endPointZParameter.SetValue(aSettingsOrNull.EndPoint.Z);
                doForceDistanceCurveParameter.SetValue(aSettingsOrNull.UseDistanceCurve);

                // SingleSpectrumSettings must not be null here. Its UseSettings flag only decides
                // whether a spectrum is taken at every point; integration time and accumulations
                // are written in either case.
                var s = aSettingsOrNull.SingleSpectrumSettings;
                doSingleSpectrumParameter.SetValue(s.UseSettings);
                integrationTimeParameter.SetValue(s.IntegrationTime);
                numberOfAccumulationsParameter.SetValue(s.Accumulations);
            }
        }

        /// <summary>
        /// Maps the enum onto the parameter's numeric value: ScanTable becomes 0, and any other
        /// mode becomes 1.
        /// </summary>
        private void setLineScanMode(LineScanMode aLineScanMode)
        {
            if (aLineScanMode == LineScanMode.ScanTable)
            {
                lineScanModeParameter.SetValue(0);
            }
            else
            {
                lineScanModeParameter.SetValue(1);
            }
        }
    }
}
