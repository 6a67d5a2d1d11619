/*
 * Simulates the single spectrum sequencer for the dummy view. SetParameters copies only
 * accumulations and integration time into properties that notify the view; Lock and Unlock go to
 * the base class, and a measurement waits a simulated or short delay and returns a synthetic
 * spectrum. The returned acquisition info carries an empty status and zero counts, with result
 * Finished.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM.DummyView;

namespace ElvoTra.COM.Sequencer.SingleSpectrum
{
    public class SingleSpectrumSequencerDummy : DummyBaseVM, ISingleSpectrumSequencer
    {
        private int numberOfAccumulations;
        private double integrationTime;
        private bool isBusy;

        /// <summary>
        /// A single static Random instance serves every instance of this class.
        /// </summary>
        private static readonly Random r = new Random();

        public SingleSpectrumSequencerDummy(bool aSimulateDelay = true)
        {
            SimulateDelay = aSimulateDelay;
        }

        /// <summary>
        /// This property and the two after it call PropChanged only when the value really changes,
        /// so setting the same value again raises no notification.
        /// </summary>
        public int NumberOfAccumulations
        {
            get => numberOfAccumulations;

            set
            {
                if (numberOfAccumulations != value)
                {
                    numberOfAccumulations = value;
                    PropChanged(nameof(NumberOfAccumulations));
                }
            }
        }
        public double IntegrationTime
        {
            get => integrationTime;

            set
            {
                if (integrationTime != value)
                {
                    integrationTime = value;
                    PropChanged(nameof(IntegrationTime));
                }
            }
        }
        public bool IsBusy
        {
            get => isBusy;

            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    PropChanged(nameof(IsBusy));
                }
            }
        }

        bool ISingleSpectrumSequencer.Lock()
        {
            Logger.LogWithCall();
            return doLock();
        }

        void ISingleSpectrumSequencer.Unlock()
        {
            unlock();
        }

        /// <summary>
        /// IsBusy is true for the duration of the wait. With SimulateDelay set, a token that is
        /// already cancelled throws before waiting DelayMs; otherwise a fixed 20 ms delay is used,
        /// which still honours the token.
        /// </summary>
        async Task<SpectraAsStringWithAcquisitionInfo> ISingleSpectrumSequencer.MeasureSingleSpectrumGetResult(CancellationToken ct)
        {
            IsBusy = true;
            if (SimulateDelay)
            {
                ct.ThrowIfCancellationRequested();
                await Task.Delay(DelayMs, ct);
            }
            else
            {
                await Task.Delay(20, ct);
            }
            IsBusy = false;
            var acquisitionInfo = new SpectraAcquisitionInfo("", 0, 0, "", "");
            return new SpectraAsStringWithAcquisitionInfo(createDummySpectrumString(), acquisitionInfo, SequencerExecutionResult.Finished);
        }

        /// <summary>
        /// The accumulation mode and its limits are ignored; only the two values shown in the view
        /// are kept.
        /// </summary>
        void ISingleSpectrumSequencer.SetParameters(SilentSingleSpectrumSettings settings)
        {
            Logger.LogWithCall();
            NumberOfAccumulations = settings.NumberOfAccumulations;
            IntegrationTime = settings.IntegrationTime;
        }

        /// <summary>
        /// Emits a text header followed by 1600 tab-separated points. x runs from 532 in steps of
        /// 0.1, so i = 0 gives 532 and i = 1599 gives 691.9. y is a random value in [0, 1) cut to
        /// float precision. Both numbers are written with the invariant culture.
        /// </summary>
        private static string createDummySpectrumString()
        {
            var sb = new StringBuilder();
            sb.Append("[ELVOTRA_TRUEMATCH_ASCII_HEADER]\n\n");
            sb.Append("[SpectrumHeader]\n");
            sb.Append("Title = 21.06.2018 11:53:51:981\n");
            sb.Append("ExcitationWavelength = 531.916015625\n");
            sb.Append("SpectrumSize = 1600\n");
            sb.Append("XDataKind = nm\n\n");
            sb.Append("[SampleMetaData]\n");
            sb.Append("int Number_Of_Accumulations = 10\n\n");
            sb.Append("[SpectrumData]\n");

            for (var i = 0; i < 1600; i++)
            {
                var x = 532d + 0.1 * i;
                double y = (float)r.NextDouble();

                sb.AppendFormat("{0}\t{1}\n", x.ToString(CultureInfo.InvariantCulture), y.ToString(CultureInfo.InvariantCulture));
            }

            return sb.ToString();
        }
    }
}
