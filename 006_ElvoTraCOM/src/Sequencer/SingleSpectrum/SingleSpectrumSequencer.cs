/*
 * Takes one silent single spectrum through COM parameters and reads back the spectrum text plus
 * acquisition status. The calls must come in order: SetParameters builds the parameter text and
 * stores it in a field, Lock locks the seven parameters, saves the idle state and then writes that
 * text, MeasureSingleSpectrumGetResult triggers the acquisition and polls a done flag, and Unlock
 * restores the saved idle state and releases the lock. SetParameters called after Lock changes
 * only the field, so the new text reaches the instrument at the next Lock. The result text is
 * parsed by convertAcquisitionStringToAcquisitionInfo into SpectraAcquisitionInfo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.COM.Client;
using ElvoTra.Base;

namespace ElvoTra.COM.Sequencer.SingleSpectrum
{
    public class SingleSpectrumSequencer : ISingleSpectrumSequencer
    {
        private readonly IWITecControlParameters comParameters;
        private readonly IWITecControlParameterLocker parameterLocker;

        private readonly IActiveSequencer activeSequencer;

        /// <summary>
        /// Text built by SetParameters; it stays null until the first SetParameters call, and that
        /// null is what Lock writes if Lock comes first.
        /// </summary>
        private string spectrumAcquisitionParameters;
        /// <summary>
        /// Lock token from the last successful Lock; Unlock disposes it.
        /// </summary>
        private IDisposable token;
        /// <summary>
        /// Idle state read during Lock, kept so that Unlock can write it back.
        /// </summary>
        private string microscopeStateOnIdleValue;
        private ICOMStringParameter microscopeStateOnIdleCOM;
        private ICOMStringParameter silentSpectrumAcquisitionParameterCOM;
        private ICOMTriggerParameter startSilentSpectrumAcquisitionCOM;
        private ICOMBoolParameter silentSpectrumSequenceDoneCOM;
        private ICOMStringParameter silentSpectrumAcquisitionInformationCOM;
        private ICOMStringParameter silentSpectrumErrorCOM;
        private ICOMStringParameter spectrumAsTextCOM;

        public SingleSpectrumSequencer(IWITecControlParameters aComParameters, IWITecControlParameterLocker aParameterLocker, IActiveSequencer aActiveSequencer)
        {
            comParameters = aComParameters;
            parameterLocker = aParameterLocker;
            activeSequencer = aActiveSequencer;

            initializeParameters();
        }

        private void initializeParameters()
        {
            microscopeStateOnIdleCOM = comParameters.GetStringParameter("UserParameters|MicroscopeStateOnIdle");
            startSilentSpectrumAcquisitionCOM = comParameters.GetTriggerParameter("MultiComm|SequencerSingleSpectrum|StartSilentSpectrumAcquisition");
            silentSpectrumAcquisitionInformationCOM = comParameters.GetStringParameter("MultiComm|SequencerSingleSpectrum|SilentSpectrumAcquisitionInformation");
            silentSpectrumAcquisitionParameterCOM = comParameters.GetStringParameter("MultiComm|SequencerSingleSpectrum|SilentSpectrumAcquisitionParameter");
            spectrumAsTextCOM = comParameters.GetStringParameter("MultiComm|SequencerSingleSpectrum|SilentSpectrumAsText");
            silentSpectrumErrorCOM = comParameters.GetStringParameter("MultiComm|SequencerSingleSpectrum|SilentSpectrumError");
            silentSpectrumSequenceDoneCOM = comParameters.GetBoolParameter("MultiComm|SequencerSingleSpectrum|SilentSpectrumSequenceDone");
        }

        /// <summary>
        /// Returns false only when locking throws ParameterLockerException, and in that case no
        /// value is read or written. Other exceptions propagate.
        /// </summary>
        bool ISingleSpectrumSequencer.Lock()
        {
            try
            {
                lockParameters();
            }
            catch (ParameterLockerException)
            {
                return false;
            }
            // The idle state has to be read before updateParameterValue overwrites it, otherwise
            // Unlock would restore the overwritten value.
            microscopeStateOnIdleValue = microscopeStateOnIdleCOM.GetValue();
            updateParameterValue();

            return true;
        }

        private void lockParameters()
        {
            var parameterList = new List<ICOMParameter>
            {
                microscopeStateOnIdleCOM,
                startSilentSpectrumAcquisitionCOM,
                silentSpectrumAcquisitionInformationCOM,
                silentSpectrumAcquisitionParameterCOM,
                spectrumAsTextCOM,
                silentSpectrumErrorCOM,
                silentSpectrumSequenceDoneCOM
            };

            token = parameterLocker.LockParameters(parameterList);
        }

        private void updateParameterValue()
        {
            // The idle state parameter is set to empty while the lock is held; the value saved in
            // Lock is written back in Unlock.
            microscopeStateOnIdleCOM.SetValue("");
            silentSpectrumAcquisitionParameterCOM.SetValue(spectrumAcquisitionParameters);
        }

        void ISingleSpectrumSequencer.Unlock()
        {
            // Does nothing if no Lock has ever succeeded.
            if (token != null)
            {
                microscopeStateOnIdleCOM.SetValue(microscopeStateOnIdleValue);
                token.Dispose();
            }
        }

        void ISingleSpectrumSequencer.SetParameters(SilentSingleSpectrumSettings settings)
        {
            Logger.LogWithCall();
            // The normal mode (accumulate all spectra) sends only the basic three lines; the
            // optimize mode adds saturation and mask; every other mode also adds the signal, SNR
            // and minimum-count limits.
            if (settings.SpectrumAccumulationMode == SpectrumAccumulationMode.AccumulateAllSpectra)
            {
                spectrumAcquisitionParameters = getBasicParameters(settings);
            }
            else if (settings.SpectrumAccumulationMode == SpectrumAccumulationMode.OptimizeAccumulationAndDoNotStop)
            {
                spectrumAcquisitionParameters = getBasicParameters(settings);
                spectrumAcquisitionParameters += $"SaturationLimit {settings.SaturationLimit} \n";
                spectrumAcquisitionParameters += $"SpectralMaskString " + settings.SpectralMask + " \n";
            }
            else
            {
                spectrumAcquisitionParameters = getBasicParameters(settings);
                spectrumAcquisitionParameters += $"SaturationLimit {settings.SaturationLimit} \n";
                spectrumAcquisitionParameters += $"LowSignalLimit {settings.LowSignalLimit} \n";
                spectrumAcquisitionParameters += $"SNRLimit {settings.SNRLimit} \n";
                spectrumAcquisitionParameters += $"MinimalNumberOfSpectraWithoutStopping {settings.MinimalNumberOfSpectraWithoutStopping} \n";
                spectrumAcquisitionParameters += $"SpectralMaskString " + settings.SpectralMask + " \n";
            }
        }

        /// <summary>
        /// Builds the three lines that every mode sends, each line ending in " \n". IntegrationTime
        /// is formatted with the invariant culture, and the enum prints its name. For example, 0.5,
        /// 10 and AccumulateAllSpectra give "IntegrationTime 0.5 \nNumberOfAccumulations 10
        /// \nSpectrumAccumulationMode AccumulateAllSpectra \n".
        /// </summary>
        private string getBasicParameters(SilentSingleSpectrumSettings settings)
        {
            var basicParameters = "IntegrationTime " + settings.IntegrationTime.ToString(CultureInfo.InvariantCulture) + " \n";
            basicParameters += $"NumberOfAccumulations {settings.NumberOfAccumulations} \n";
            basicParameters += $"SpectrumAccumulationMode {settings.SpectrumAccumulationMode} \n";
            return basicParameters;
        }

        /// <summary>
        /// On cancellation the active sequencer is stopped and awaited before the exception is
        /// rethrown, so the instrument is not left acquiring. Any other exception propagates
        /// without stopping the sequencer.
        /// </summary>
        async Task<SpectraAsStringWithAcquisitionInfo> ISingleSpectrumSequencer.MeasureSingleSpectrumGetResult(CancellationToken ct)
        {
            Logger.LogInvoke();
            try
            {
                var (singleSpectrum, execResult) = await measureSingleSpectrumGetResult(ct);
                var acquisitionParameters = getAcquisitionInfo();
                Logger.LogFinished();
                return new SpectraAsStringWithAcquisitionInfo(singleSpectrum, acquisitionParameters, execResult);
            }
            catch (OperationCanceledException)
            {
                await activeSequencer.StopActiveSequencerAndWaitUntilFinished();
                Logger.LogFinished("OperationCanceled");
                throw;
            }
        }

        /// <summary>
        /// The done flag is cleared before the trigger fires, so a true left over from the previous
        /// acquisition cannot end the poll at once. The loop waits 100 ms before each check, and a
        /// cancelled token ends it through Task.Delay throwing OperationCanceledException. The
        /// spectrum text is read only after the sequencer reports that it has finished.
        /// </summary>
        private async Task<(string spectrum, SequencerExecutionResult result)> measureSingleSpectrumGetResult(CancellationToken ct)
        {
            silentSpectrumSequenceDoneCOM.SetValue(false);
            await Task.Run(async () => 
            { 
                startSilentSpectrumAcquisitionCOM.ExecuteTrigger();
                do
                {
                    await Task.Delay(100, ct);
                } while (!silentSpectrumSequenceDoneCOM.GetValue());
            }, ct);
            SequencerExecutionResult executionResult = await activeSequencer.WaitActiveSequencerFinished(ct);
            return (spectrumAsTextCOM.GetValue(), executionResult);
        }

        /// <summary>
        /// Reads both strings after the measurement; the error string decides whether the
        /// information text is parsed.
        /// </summary>
        private SpectraAcquisitionInfo getAcquisitionInfo()
        {
            var acquisitionStatusString = silentSpectrumAcquisitionInformationCOM.GetValue();
            var status = silentSpectrumErrorCOM.GetValue();
            return convertAcquisitionStringToAcquisitionInfo(acquisitionStatusString, status);
        }

        private static SpectraAcquisitionInfo convertAcquisitionStringToAcquisitionInfo(string acquisitionInfo, string status)
        {
            if (status == "Ok")
            {
                var acquisitionInfoLines = acquisitionInfo.Split('\n');
                var lastStateString = acquisitionInfoLines[0].Split(' ');
                var numberOfSpectraAcceptedString = acquisitionInfoLines[1].Split(' ');
                var numberOfSpectraAcquiredString = acquisitionInfoLines[2].Split(' ');
                var foundSignalString = acquisitionInfoLines[3].Split(' ');
                return new SpectraAcquisitionInfo(lastStateString[1], int.Parse(numberOfSpectraAcceptedString[1]), int.Parse(numberOfSpectraAcquiredString[1]), status, foundSignalString[1]);
            }
            return new SpectraAcquisitionInfo(status);
        }
    }

    /// <summary>
    /// Immutable result of one acquisition. The status-only constructor fills the other members
    /// with empty strings and zeros.
    /// </summary>
    public class SpectraAcquisitionInfo
    {
        public SpectraAcquisitionInfo(string aLastState, int aNumberOfSpectraAccepted, int aNumberOfSpectraAcquired, string aStatus, string aFoundSignal)
        {
            LastState = aLastState;
            NumberOfSpectraAccepted = aNumberOfSpectraAccepted;
            NumberOfSpectraAcquired = aNumberOfSpectraAcquired;
            Status = aStatus;
            FoundSignal = aFoundSignal;
        }

        public SpectraAcquisitionInfo(string aStatus)
        {
            Status = aStatus;
            LastState = "";
            NumberOfSpectraAccepted = 0;
            NumberOfSpectraAcquired = 0;
            FoundSignal = "";
        }

        public string LastState { get; }
        public int NumberOfSpectraAccepted { get; }

        public int NumberOfSpectraAcquired { get; }

        public string Status { get; }
        public string FoundSignal { get; }
    }


}
