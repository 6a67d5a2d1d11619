/*
 * Drives the instrument's spectral autofocus through named remote parameters. The constructor
 * resolves every parameter once by path and registers the ones to restore later. SetConfig must
 * supply a configuration before LockAndSetParams, which checks the Z span, locks the parameters,
 * memorizes their values and writes the configuration. PerformAutofocus fires the start trigger
 * and awaits the active sequencer. Unlock restores the memorized values and releases the lock, and
 * the token field tells it whether there is anything to undo.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM.Client;

namespace ElvoTra.COM.Sequencer.Autofocus
{
    public class SpectralAutofocus : ISpectralAutofocus
    {
        private readonly IWITecControlParameters comParameters;
        private readonly IWITecControlParameterLocker parameterLocker;
        private readonly IActiveSequencer activeSequencer;

        /// <summary>
        /// Set by lockParameters, and disposed and cleared by Unlock or by a failed setParameters;
        /// while it is null, Unlock does nothing.
        /// </summary>
        private IDisposable token;

        private ICOMStringParameter microscopeStateOnStartAutoFocusCOMParameter;
        private ICOMTriggerParameter startAutoFocusCOMParameter;
        private ICOMFloatParameter maximumRangeCOMParameter;
        private ICOMFloatParameter centerCOMParameter;
        private ICOMFloatParameter minimalIntegrationTimeCOMParameter;
        private ICOMFloatParameter stepSizeMultiplierCOMParameter;
        private ICOMEnumParameter autoFocusModeCOMParameter;
        private ICOMStringParameter spectralMaskCOMParameter;
        private ICOMBoolParameter listenMaskCOMParameter;
        private ICOMFloatParameter zRangeCOMParameter;

        private AutofocusConfiguration config;

        private readonly IParameterStateResetter parameterResetter = new ParameterStateResetter();

        public SpectralAutofocus(IWITecControlParameters aComParameters, IWITecControlParameterLocker aParameterLocker, IActiveSequencer aActiveSequencer)
        {
            comParameters = aComParameters;
            parameterLocker = aParameterLocker;
            activeSequencer = aActiveSequencer;
            initializeParameters();
            initParameterResetter();
        }

        bool ISpectralAutofocus.LockAndSetParams()
        {
            Logger.LogWithCall();

            // Runs before locking, so a range error throws SpectralAutofocusException with nothing
            // locked; config must already be set, because it is read here.
            throwIfZRangeNotValid();
            
            try
            {
                // A lock conflict is reported as false instead of thrown; other exceptions
                // propagate.
                lockParameters();
            }
            catch (ParameterLockerException)
            {
                return false;
            }

            // Memorized after locking and before writing, so Unlock restores the values that were
            // in place when the lock was taken.
            memorizeState();

            try
            {
                setParameters();
            }
            catch
            {
                // Releasing the lock before rethrowing leaves nothing locked, so a later Unlock
                // does nothing.
                token.Dispose();
                token = null;
                throw;
            }

            return true;
        }

        private void throwIfZRangeNotValid()
        {
            // The Z travel is centred on zero. A travel of 200 allows -100 to 100. Center 40 with
            // MaximumRange 100 spans -10 to 90 and passes, while Center 60 spans 10 to 110 and
            // throws.
            var range = zRangeCOMParameter.GetValue();
            var zMin = -range / 2.0;
            var zMax = range / 2.0;
            var minRange = config.Center - config.MaximumRange / 2.0;
            var maxRange = config.Center + config.MaximumRange / 2.0;
            if (minRange < zMin || maxRange > zMax)
            {
                throw new SpectralAutofocusException("The selected range for Auto Focus is outside the allowed range.\nPlease reduce the Z-Range for this measurement or extend the maximum Z-Range");
            }
        }

        void ISpectralAutofocus.Unlock()
        {
            Logger.LogWithCall();

            if (token != null)
            {
                // The memorized values are restored while the lock is still held; only then is the
                // lock released.
                parameterResetter.ResetStates();
                token.Dispose();
                token = null;
            }
        }

        void ISpectralAutofocus.SetConfig(AutofocusConfiguration aConfig)
        {
            Logger.LogWithCall();
            this.config = aConfig;
        }

        async Task<SequencerExecutionResult> ISpectralAutofocus.PerformAutofocus(CancellationToken ct)
        {
            Logger.LogInvoke();
            
            // The trigger fires whatever the state of ct; the token only affects the wait for the
            // sequencer, whose result is returned as is.
            startAutoFocusCOMParameter.ExecuteTrigger();

            var result = await activeSequencer.WaitActiveSequencerFinished(ct);

            Logger.LogFinished();
            
            return result;
        }

        private void initializeParameters()
        {
            // Resolved once, from the constructor. The last parameter is only read by the range
            // check and is neither locked nor restored.
            microscopeStateOnStartAutoFocusCOMParameter = comParameters.GetStringParameter("UserParameters|SequencerAutoFocus|MicroscopeStateOnStart");
            startAutoFocusCOMParameter = comParameters.GetTriggerParameter("UserParameters|SequencerAutoFocus|Start");
            maximumRangeCOMParameter = comParameters.GetFloatParameter("UserParameters|SequencerAutoFocus|MaximumRange");
            centerCOMParameter = comParameters.GetFloatParameter("UserParameters|SequencerAutoFocus|Center");
            minimalIntegrationTimeCOMParameter = comParameters.GetFloatParameter("UserParameters|SequencerAutoFocus|MinimalIntegrationTime");
            stepSizeMultiplierCOMParameter = comParameters.GetFloatParameter("UserParameters|SequencerAutoFocus|StepSizeMultiplier");
            autoFocusModeCOMParameter = comParameters.GetEnumParameter("UserParameters|SequencerAutoFocus|AutoFocusMode");
            spectralMaskCOMParameter = comParameters.GetStringParameter("UserParameters|SpectralDataAnalysis|Mask");
            listenMaskCOMParameter = comParameters.GetBoolParameter("UserParameters|SpectralDataAnalysis|ListenMask");
            zRangeCOMParameter = comParameters.GetFloatParameter("UserParameters|HardwareConstraints|MaximumZStepperTravel");
        }

        private void lockParameters()
        {
            var parametersToLock = new List<ICOMParameter>
            {
                microscopeStateOnStartAutoFocusCOMParameter,
                startAutoFocusCOMParameter,
                maximumRangeCOMParameter,
                centerCOMParameter,
                minimalIntegrationTimeCOMParameter,
                stepSizeMultiplierCOMParameter,
                autoFocusModeCOMParameter,
                spectralMaskCOMParameter,
                listenMaskCOMParameter
            };
            
            // All nine parameters are locked as one set; if LockParameters throws, token is not
            // assigned.
            token = parameterLocker.LockParameters(parametersToLock);
        }

        private void initParameterResetter()
        {
            // Seven parameters are restored on Unlock; the start trigger and the listen-mask flag
            // are locked but not registered here.
            parameterResetter.AddParameter(microscopeStateOnStartAutoFocusCOMParameter);
            parameterResetter.AddParameter(maximumRangeCOMParameter);
            parameterResetter.AddParameter(centerCOMParameter);
            parameterResetter.AddParameter(minimalIntegrationTimeCOMParameter);
            parameterResetter.AddParameter(autoFocusModeCOMParameter);
            parameterResetter.AddParameter(stepSizeMultiplierCOMParameter);
            parameterResetter.AddParameter(spectralMaskCOMParameter);
        }

        private void memorizeState()
        {
            parameterResetter.MemorizeStates();
        }

        private void setParameters()
        {
            try
            {
                microscopeStateOnStartAutoFocusCOMParameter.SetValue("");
                maximumRangeCOMParameter.SetValue(config.MaximumRange);
                centerCOMParameter.SetValue(config.Center);
                minimalIntegrationTimeCOMParameter.SetValue(config.MinimalIntegrationTime);
                autoFocusModeCOMParameter.SetValue(1);
                stepSizeMultiplierCOMParameter.SetValue(config.StepSizeMultiplier);
                // A null SpectralMask is sent as an empty string.
                spectralMaskCOMParameter.SetValue(config.SpectralMask ?? "");
                listenMaskCOMParameter.SetValue(false);
            }
            catch (Exception e)
            {
                // Logs the whole configuration through its ToString, then rethrows to
                // LockAndSetParams, which releases the lock.
                Logger.LogWithCall($"Unable to set Parameters: {config}\nException: {e}");
                throw;
            }
        }
    }
}
