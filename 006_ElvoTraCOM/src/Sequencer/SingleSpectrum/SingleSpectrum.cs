using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.COM.Client;
using ElvoTra.Base.Persistence;

namespace ElvoTra.COM.Sequencer.SingleSpectrum
{
    public class SingleSpectrum : ISingleSpectrum
    {
        private readonly IActiveSequencer activeSequencer;
        private readonly IWITecControlParameterLocker parameterLocker;

        private readonly ICOMTriggerParameter startSingleSpectrumCOM;
        private readonly ICOMFloatParameter integrationTimeCOM;
        private readonly ICOMIntParameter numberOfAccumulationsCOM;

        public SingleSpectrum(IActiveSequencer aActiveSequencer, IWITecControlParameters aComParameters, 
            IWITecControlParameterLocker aParameterLocker)
        {
            activeSequencer = aActiveSequencer;
            parameterLocker = aParameterLocker;
            // The three handles are looked up once here and reused by every RunSingleSpectrum
            // call.
            startSingleSpectrumCOM = aComParameters.GetTriggerParameter("UserParameters|SequencerSingleSpectrum|Start");
            integrationTimeCOM = aComParameters.GetFloatParameter("UserParameters|SequencerSingleSpectrum|IntegrationTime");
            numberOfAccumulationsCOM = aComParameters.GetIntParameter("UserParameters|SequencerSingleSpectrum|NrOfAccumulations");
        }

        public async Task<SequencerExecutionResult> RunSingleSpectrum(SingleSpectrumSettings aSettings, CancellationToken ct)
        {
            // Only integration time and accumulations go into the locked list; the start trigger
            // is not locked.
            var parameters = new List<ICOMParameter>
            {
                integrationTimeCOM,
                numberOfAccumulationsCOM
            };
            // The lock is held across the await and released when the using block ends, including
            // when the run throws or is cancelled.
            using (var lockRAII = parameterLocker.LockParameters(parameters))
            {
                // Settings are written after the lock is taken, so the write and the whole
                // acquisition fall inside the same locked region.
                setSettingsIfUseTrue(aSettings);
                // Passes the trigger handle and the active sequencer directly to the without-lock
                // variant of ExecuteSequencer.
                SequencerExecutionResult result = await ExecuteSequencer.RunSequencerWithoutLock(startSingleSpectrumCOM, activeSequencer, ct);
                result.SetIgnoreWarning(true);
                return result;
            }
        }

        private void setSettingsIfUseTrue(SingleSpectrumSettings aSettings)
        {
            // When UseSettings is false, the control's current integration time and accumulation
            // count are left untouched.
            if (aSettings.UseSettings)
            {
                integrationTimeCOM.SetValue(aSettings.IntegrationTime);
                numberOfAccumulationsCOM.SetValue(aSettings.Accumulations);
            }
        }
    }

    public class SingleSpectrumDummy : ISingleSpectrum
    {
        private readonly IActiveSequencer activeSequencer;

        public SingleSpectrumDummy(IActiveSequencer aActiveSequencer)
        {
            activeSequencer = aActiveSequencer;
        }

        public async Task<SequencerExecutionResult> RunSingleSpectrum(SingleSpectrumSettings aSettings, CancellationToken ct)
        {
            // Ignores the settings and delegates to DummySequenceRunner with 2000, leaving the
            // waiting and the result to that helper.
            return await DummySequenceRunner.RunDummySequence(activeSequencer, 2000, ct);
        }
    }

    /// <summary>
    /// Immutable input to RunSingleSpectrum. IntegrationTime and Accumulations are applied only
    /// when UseSettings is true.
    /// </summary>
    public class SingleSpectrumSettings
    {
        public SingleSpectrumSettings(float aIntegrationTime, int aAccumulations, bool aUseSettings)
        {
            IntegrationTime = aIntegrationTime;
            Accumulations = aAccumulations;
            UseSettings = aUseSettings;
        }

        public float IntegrationTime { get; }

        public int Accumulations { get; }

        public bool UseSettings { get; }
    }

    public class SpectraAsStringWithAcquisitionInfo
    {
        public string SpectraOrNull { get; }
        public SpectraAcquisitionInfo AcquisitionInfo { get; }
        public SequencerExecutionResult SequencerExecutionResult { get; }

        public SpectraAsStringWithAcquisitionInfo(string aSpectraString, SpectraAcquisitionInfo acquisitionInfo, SequencerExecutionResult aResult)
        {
            // Null and empty strings are both stored as null, so callers need only a null check;
            // for example, "" gives SpectraOrNull == null.
            if (string.IsNullOrEmpty(aSpectraString))
            {
                SpectraOrNull = null;
            }
            else
            {
                SpectraOrNull = aSpectraString;
            }
            AcquisitionInfo = acquisitionInfo;
            SequencerExecutionResult = aResult;
        }

        public override string ToString()
        {
            // With a null spectrum, the null-conditional gives null, which concatenates as
            // nothing, so the text ends at "Length: ".
            return "Spectrum as String, Length: " + SpectraOrNull?.Length;
        }
    }

    /// <summary>
    /// Version and FirstVersion record when each field entered the saved form. The first two fields
    /// have no FirstVersion. The four limit fields and SpectrumAccumulationMode start at version 2,
    /// and SpectralMask starts at version 3.
    /// </summary>
    [ElvoTraSave("AE727E93-50B1-44C8-A074-D326F41B2D81", Version = 3)]
    public class SilentSingleSpectrumSettings
    {
        [ElvoTraSave("7EECCD53-9110-41DD-9B0C-972C239B78C2")]
        public int NumberOfAccumulations;

        [ElvoTraSave("3560C4DE-80A1-4F69-AFB8-870729A95C31")]
        public double IntegrationTime;

        [ElvoTraSave("898a9557-e12f-4bbf-a288-363fa0a12d9c", FirstVersion = 2)]
        public int SaturationLimit;

        [ElvoTraSave("8601c16d-f6bb-47bf-ac78-c3289672551b", FirstVersion = 2)]
        public int LowSignalLimit;

        [ElvoTraSave("9522e0b6-8665-4fef-af81-426b88a345cf", FirstVersion = 2)]
        public int SNRLimit;

        [ElvoTraSave("52ce21be-2aff-4442-a49a-dc6f97ebe520", FirstVersion = 2)]
        public int MinimalNumberOfSpectraWithoutStopping;

        [ElvoTraSave("32de18e7-f35e-4973-91aa-255b141de6db", FirstVersion = 2)]
        public SpectrumAccumulationMode SpectrumAccumulationMode;

        [ElvoTraSave("2845b5b3-94a1-4f49-b992-160ed9aabd9c", FirstVersion = 3)]
        public string SpectralMask;
        /// <summary>
        /// This field is static and has no ElvoTraSave attribute, so it is shared by all instances
        /// with bounds 250 and 4000.
        /// </summary>
        public static readonly Base.DoubleRange DefaultMaskRange = new Base.DoubleRange(250, 4000);

        public SilentSingleSpectrumSettings(int numberOfAccumulations, double integrationTime, int saturationLimit, int lowSignalLimit, int snrLimit, int minimalNumberOfSpectraWithoutStopping, SpectrumAccumulationMode spectrumAccumulationMode, string spectralMask)
        {
            NumberOfAccumulations = numberOfAccumulations;
            IntegrationTime = integrationTime;
            SaturationLimit = saturationLimit;
            LowSignalLimit = lowSignalLimit;
            SNRLimit = snrLimit;
            MinimalNumberOfSpectraWithoutStopping = minimalNumberOfSpectraWithoutStopping;
            SpectrumAccumulationMode = spectrumAccumulationMode;
            SpectralMask = spectralMask;
        }

        /// <summary>
        /// Sets defaults for the six numeric fields only. SpectrumAccumulationMode keeps its enum
        /// default and SpectralMask stays null.
        /// </summary>
        public SilentSingleSpectrumSettings()
        {
            NumberOfAccumulations = 100;
            IntegrationTime = 0.1;
            SaturationLimit = 60000;
            LowSignalLimit = 50;
            SNRLimit = 40;
            MinimalNumberOfSpectraWithoutStopping = 3;
        }
    }
}
