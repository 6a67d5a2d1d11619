/*
 * Immutable, serializable record of one UHTS grating's EEPROM values: the grating constant, the
 * blaze wavelength, an in-use flag stored as a 32-bit word, and calibration terms for offset,
 * adjust, first-order sine correction, delta, focal length and harmonic drive correction. The
 * public constructors build either a header-only record, with all calibration terms zero, or a
 * full one. The With methods copy a record through a private constructor and replace one group of
 * terms. Derived properties turn the raw words into a grating number, type, gamma angle and
 * display string.
 */
using ElvoTra.SpectrographMath;
using System;
using static System.Environment;
using static ElvoTra.Base.StringExtensions;

namespace ElvoTra.SpectrographService.Contracts
{
    [Serializable]
    public class UHTSGratingEEPROMData
    {
        public readonly int GratingIndex0Based;
        public readonly float GratingConstant;   // in Groves/mm
        public readonly float BlazeWavelength;
        public readonly uint Type;               // Treated as boolean: 0 or 0xffffffff

        public readonly float Offset_AngleRad;
        public readonly float Adjust;

        public readonly float SineAmplitude_1stOrder;
        public readonly float SinePhase_1stOrder;

        public readonly float Delta;
        public readonly float FocalLength;

        public readonly float HarmonicDriveCorrectionFactor;

        public UHTSGratingEEPROMData(int gratingIndex0Based, uint gratingType, float grovesPerMM, float blazeWL)
        {
            GratingIndex0Based = gratingIndex0Based;
            // Any other word is rejected, so Type only ever holds 0 or 0xffffffff, which
            // UseGrating and GratingType rely on.
            if (gratingType != 0 && gratingType != 0xffffffff)
            {
                throw new ArgumentException("gratingType must be 0xffffffff or 0");
            }
            Type = gratingType;
            GratingConstant = grovesPerMM;
            BlazeWavelength = blazeWL;
        }
        public UHTSGratingEEPROMData(int aGratingIndex0Based, bool aUseGrating, float aGroovesPerMM, float aBlazeWL, float aOffset, float aAdjust, float aSineAmp_1st, float aSinePhase_1st, float aDelta, float aFocalLength, float aHarmonicDriveCorrectionFactor)
        {
            GratingIndex0Based = aGratingIndex0Based;
            // True is stored as 0 and false as all ones, so UseGrating reads back the value passed
            // here.
            if (aUseGrating)
            {
                Type = 0;
            }
            else
            {
                Type = 0xffffffff;
            }
            GratingConstant = aGroovesPerMM;
            BlazeWavelength = aBlazeWL;
            Offset_AngleRad = aOffset;
            Adjust = aAdjust;
            SineAmplitude_1stOrder = aSineAmp_1st;
            SinePhase_1stOrder = aSinePhase_1st;
            Delta = aDelta;
            FocalLength = aFocalLength;
            HarmonicDriveCorrectionFactor = aHarmonicDriveCorrectionFactor;
        }

        /// <summary>
        /// Chains to the validating constructor to copy index, type, grating constant and blaze,
        /// then sets every calibration term from the arguments.
        /// </summary>
        private UHTSGratingEEPROMData(UHTSGratingEEPROMData previous, float aOffset, float aAdjust, float aSineAmp_1st, float aSinePhase_1st, float aDelta, float aFocalLength, float aHDCorrectionFactor) : this(previous.GratingIndex0Based, previous.Type, previous.GratingConstant, previous.BlazeWavelength)
        {
            Offset_AngleRad = aOffset;
            Adjust = aAdjust;
            SineAmplitude_1stOrder = aSineAmp_1st;
            SinePhase_1stOrder = aSinePhase_1st;

            Delta = aDelta;
            FocalLength = aFocalLength;

            HarmonicDriveCorrectionFactor = aHDCorrectionFactor;
        }

        public bool UseGrating { get { return Type == 0; } }
        /// <summary>
        /// Gamma is twice the Autocollimation angle
        /// </summary>
        public double GammaRad { get { return GammaFromAdjustValue(Adjust); } }

        public GratingType GratingType { get { return (Type == 0) ? GratingType.Grating : GratingType.invalid; } }
        /// <summary>
        /// The cast truncates toward zero: a grating constant of 1199.9 gives 1199 grooves per mm.
        /// </summary>
        public GratingGroovesPerMM GroovesPerMM { get { return new GratingGroovesPerMM((int)GratingConstant); } }
        public GratingNr GratingNumber { get { return UHTSGrating.GratingNumberFromInternalGratingIndex(GratingIndex0Based); } }
        public string InfoString
        {
            get
            {
                // Joins three lines with Environment.NewLine; the offset is stored in radians and
                // shown in degrees.
                return String.Join(Environment.NewLine,
                    $"Grating Constant: {GroovesPerMM}",
                    $"Blaze WL: {BlazeWavelength.ToStringInvariant("f3")}",
                    $"Offset: {Angle.FromRad(Offset_AngleRad).ToString(Angle.DisplayStyle.Degree)}"
                );
            }
        }

        /// <summary>
        /// Inverse of AdjustValueFromGamma: adjust 2 gives acos(1) = 0, so gamma is 0, and adjust 0
        /// gives 2 * pi/2 = pi. Values outside -2 to 2 make Math.Acos return NaN.
        /// </summary>
        public static double GammaFromAdjustValue(float aAdjustValue)
        {
            return 2 * Math.Acos(aAdjustValue / 2.0);
        }

        /// <summary>
        /// Round-trips with GammaFromAdjustValue for gamma between 0 and 2*pi, apart from float
        /// rounding once stored in Adjust. For example, gamma pi gives 2*cos(pi/2) = 0.
        /// </summary>
        public static double AdjustValueFromGamma(double aGammaRad)
        {
            // From AN: D E L T A Y ( AN )
            // SMARTSPEC03: Adjust = 2*cos(gamma/2.0);
            return 2 * Math.Cos(aGammaRad / 2);
        }

        /// <summary>
        /// Each With method returns a new record and leaves this one unchanged.
        /// </summary>
        public UHTSGratingEEPROMData WithOffsetAndAdjust(float aOffset, float aAdjust)
        {
            return new UHTSGratingEEPROMData(this, aOffset, aAdjust, SineAmplitude_1stOrder, SinePhase_1stOrder, Delta, FocalLength, HarmonicDriveCorrectionFactor);
        }
        public UHTSGratingEEPROMData WithDeltaAndFocalLength(float aDelta, float aFocalLength)
        {
            return new UHTSGratingEEPROMData(this, Offset_AngleRad, Adjust, SineAmplitude_1stOrder, SinePhase_1stOrder, aDelta, aFocalLength, HarmonicDriveCorrectionFactor);
        }
        public UHTSGratingEEPROMData WithFirstOrderSineCorrection(float Amplitude, float Phase)
        {
            return new UHTSGratingEEPROMData(this, Offset_AngleRad, Adjust, Amplitude, Phase, Delta, FocalLength, HarmonicDriveCorrectionFactor);
        }
        public UHTSGratingEEPROMData WithHarmonicDriveCorrection(float aHarmonicDriveCorrectionFactor)
        {
            return new UHTSGratingEEPROMData(this, Offset_AngleRad, Adjust, SineAmplitude_1stOrder, SinePhase_1stOrder, Delta, FocalLength, aHarmonicDriveCorrectionFactor);
        }
    }
}
