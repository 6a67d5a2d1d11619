/*
 * Holds the persisted autofocus settings that SpectralAutofocus writes into the instrument's
 * parameters: integration time, step multiplier, scan range, centre and spectral mask. The
 * ElvoTraSave attributes mark the class and each field for the persistence layer.
 */
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.COM.Sequencer.Autofocus
{
    [ElvoTraSave("A448D4A3-F4B4-4755-8CAC-58E918C8BE96", Version = 2)]
    public class AutofocusConfiguration
    {
        [ElvoTraSave("B1990672-86BB-412C-989C-603F02CB61D3")]
        public double MinimalIntegrationTime;

        [ElvoTraSave("7A6E63A5-F9DE-4152-B025-1AF85754CCEE")]
        public double StepSizeMultiplier;

        [ElvoTraSave("A528B956-EAD8-4F7A-A2EE-EB8AB35766BF")]
        public double MaximumRange;

        [ElvoTraSave("B1355110-D757-42AA-A051-E49786A99B8B")]
        public double Center;

        /// <summary>
        /// The only field carrying FirstVersion, set to 2 to match the class Version.
        /// </summary>
        [ElvoTraSave("E2114468-316B-406C-872D-A6335B0C728B", FirstVersion = 2)]
        public string SpectralMask;

        /// <summary>
        /// Shared default range for the mask; the parameterless constructor turns it into the mask
        /// string through RangeMaskHelper.
        /// </summary>
        public static readonly DoubleRange DefaultMaskRange = new DoubleRange(250, 4000);

        public AutofocusConfiguration(double minimalIntegrationTime, double stepSizeMultiplier, double maximumRange, double center, string aSpectralMask)
        {
            this.MinimalIntegrationTime = minimalIntegrationTime;
            this.StepSizeMultiplier = stepSizeMultiplier;
            this.MaximumRange = maximumRange;
            this.Center = center;
            this.SpectralMask = aSpectralMask;
        }

        /// <summary>
        /// The defaults give a 100-wide range centred at 40, i.e. -10 to 90. SpectralAutofocus
        /// requires this span to lie within the Z travel.
        /// </summary>
        public AutofocusConfiguration()
        {
            this.Center = 40;
            this.MaximumRange = 100;
            this.MinimalIntegrationTime = 0.05;
            this.StepSizeMultiplier = 1;
            SpectralMask = RangeMaskHelper.RangeToMaskString(DefaultMaskRange);
        }

        /// <summary>
        /// Used in the failure log when writing the instrument parameters throws.
        /// </summary>
        public override string ToString()
        {
            return "MinimalIntegrationTime - " + MinimalIntegrationTime + ", StepSizeMultiplier - " + StepSizeMultiplier +
                   ", MaximumRange - " + MaximumRange + ", Center - " + Center + ", SpectralMask - " + SpectralMask;
        }
    }
}
