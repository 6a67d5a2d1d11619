/*
 * Implements the autofocus interface without touching the instrument. SetConfig copies four
 * configuration values into bindable properties, and the lock calls go to the base class's doLock
 * and unlock. PerformAutofocus optionally waits DelayMs before reporting Finished.
 */
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM.DummyView;

namespace ElvoTra.COM.Sequencer.Autofocus
{
    public class SpectralAutofocusDummy : DummyBaseVM, ISpectralAutofocus
    {
        private double minimalIntegrationTime;
        private double stepSizeMultiplier;
        private double maximumRange;
        private double center;

        /// <summary>
        /// The delay is on by default, unlike the scan table, where it defaults to off.
        /// </summary>
        public SpectralAutofocusDummy(bool aSimulateDelay = true)
        {
            SimulateDelay = aSimulateDelay;
        }

        public double MinimalIntegrationTime
        {
            get { return minimalIntegrationTime; }
            set
            {
                // Equality guard: PropChanged is raised only when the value actually changes.
                if (minimalIntegrationTime != value)
                {
                    minimalIntegrationTime = value;
                    PropChanged(nameof(MinimalIntegrationTime));
                }
            }
        }

        public double StepSizeMultiplier
        {
            get { return stepSizeMultiplier; }
            set
            {
                if (stepSizeMultiplier != value)
                {
                    stepSizeMultiplier = value;
                    PropChanged(nameof(StepSizeMultiplier));
                }
            }
        }

        public double MaximumRange
        {
            get { return maximumRange; }
            set
            {
                if (maximumRange != value)
                {
                    maximumRange = value;
                    PropChanged(nameof(MaximumRange));
                }
            }
        }

        public double Center
        {
            get { return center; }
            set
            {
                if (center != value)
                {
                    center = value;
                    PropChanged(nameof(Center));
                }
            }
        }

        bool ISpectralAutofocus.LockAndSetParams()
        {
            // The result comes straight from the base class's doLock; no range check or parameter
            // writes happen here.
            return doLock();
        }

        void ISpectralAutofocus.Unlock()
        {
            unlock();
        }

        void ISpectralAutofocus.SetConfig(AutofocusConfiguration aSettings)
        {
            Logger.LogWithCall();
            // SpectralMask is not copied, and a null configuration throws NullReferenceException
            // on the first read.
            MinimalIntegrationTime = aSettings.MinimalIntegrationTime;
            StepSizeMultiplier = aSettings.StepSizeMultiplier;
            MaximumRange = aSettings.MaximumRange;
            Center = aSettings.Center;
        }

        async Task<SequencerExecutionResult> ISpectralAutofocus.PerformAutofocus(CancellationToken cancellationToken)
        {
            Logger.LogWithCall();
            
            // With the delay on, cancelling the token ends the wait with TaskCanceledException
            // instead of a result; otherwise the result is always Finished.
            if (SimulateDelay)
            {
                await Task.Delay(DelayMs, cancellationToken);
            }

            return SequencerExecutionResult.Finished;
        }
    }
}
