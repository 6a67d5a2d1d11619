/*
 * Defines the calibration peak records and the unit-carrying value types used by the spectrograph
 * math. The three peak-info classes pass their emission line and position to a shared base
 * constructor and also keep them in typed fields. Wavelength, Intensity, SpectralPeakWidth,
 * GratingGroovesPerMM and Angle derive from PhysicalProperty, which stores the value and runs each
 * subclass's range check once during construction. Angle is stored in radians and can be combined
 * with + and -, and the grating type converts between grooves per millimetre and line distance in
 * nanometres.
 */
using System;
using ElvoTra.Base;
using ElvoTra.InstrumentationService.Contracts;
using ElvoTra.SpectrographService.Contracts;
using Calibration = ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectrographMath
{
    [Serializable]
    public class PeakInfoFromCalibSpectrumActon : PeakInfoFromCalibSpectrumBase
    {
        /// <summary>
        /// Keeps the emission line in its specific type, so callers can read its fields without
        /// casting what the base class stores.
        /// </summary>
        public readonly Calibration.EmissionLineInfoActon EmissionLineActon;

        public PeakInfoFromCalibSpectrumActon(Calibration.EmissionLineInfoActon emissionLine, SpectrographPosition spectrographPosition, Calibration.DetectedPeakInfo foundPeakInfo, double expectedPeakPosition)
            : base(emissionLine, spectrographPosition, foundPeakInfo, expectedPeakPosition)
        {
            EmissionLineActon = emissionLine;
        }
    }

    [Serializable]
    public class PeakInfoFromCalibSpectrumUHTS : PeakInfoFromCalibSpectrumBase
    {
        public readonly Calibration.EmissionLineInfoUHTS EmissionLineUHTS;
        /// <summary>
        /// Keeps the position in its derived type, while the base constructor only receives it as a
        /// SpectrographPosition.
        /// </summary>
        public readonly UHTSSpectrographPosition UHTSPos;

        public PeakInfoFromCalibSpectrumUHTS(Calibration.EmissionLineInfoUHTS emissionLine, UHTSSpectrographPosition spectrographPosition, Calibration.DetectedPeakInfo foundPeakInfo, double expectedPeakPosition)
            : base(emissionLine, spectrographPosition, foundPeakInfo, expectedPeakPosition)
        {
            EmissionLineUHTS = emissionLine;
            UHTSPos = spectrographPosition;
        }
    }

    [Serializable]
    public class PeakInfoFromCalibSpectrumFixed : PeakInfoFromCalibSpectrumBase
    {
        public readonly Calibration.EmissionLineInfoFixed EmissionLineFixed;

        public PeakInfoFromCalibSpectrumFixed(Calibration.EmissionLineInfoFixed emissionLine, SpectrographPosition spectrographPosition, Calibration.DetectedPeakInfo foundPeakInfo, double expectedPeakPosition)
            : base(emissionLine, spectrographPosition, foundPeakInfo, expectedPeakPosition)
        {
            EmissionLineFixed = emissionLine;
        }
    }


    [Serializable]
    public class Wavelength : PhysicalProperty
    {
        /// <summary>
        /// The value is stored as given in nanometres, and ToString shows three decimals, for
        /// example 546.0740 becomes "546.074 nm".
        /// </summary>
        public Wavelength(double aWavelength)
            : base(aWavelength, "nm")
        {
            ToStringFormatSpecifier = "f3";
        }

        /// <summary>
        /// Accepts any value, including negative ones and NaN.
        /// </summary>
        protected override void ValidateValueRange_ThrowIfInvalid()
        {
        }
    }

    public class Intensity : PhysicalProperty
    {
        public static readonly double MaximumAllowedIntensity = 1000000;

        public Intensity(double aIntensity)
            : base(aIntensity, "")
        {
        }

        protected override void ValidateValueRange_ThrowIfInvalid()
        {
            // Both bounds are inclusive, so 0 and 1000000 are accepted and anything outside them
            // fails during construction.
            if (Value < 0 || Value > MaximumAllowedIntensity)
            {
                throw new PhysicalPropertyOutOfRangeException(string.Format("Intensity must be in Range 0 - {0}", MaximumAllowedIntensity));
            }
        }
    }


    public class SpectralPeakWidth : PhysicalProperty
    {
        public static readonly double MinimumPeakWidth = 1;
        public static readonly double MaximumPeakWidth = 20;

        public SpectralPeakWidth(double aWidth_FWHM)
            : base(aWidth_FWHM, "")
        {
        }

        protected override void ValidateValueRange_ThrowIfInvalid()
        {
            // The full width at half maximum must lie between 1 and 20, both inclusive. A width of
            // 0.5 throws before the object exists.
            if (Value < MinimumPeakWidth || Value > MaximumPeakWidth)
            {
                throw new PhysicalPropertyOutOfRangeException(string.Format("Peak Width (FWHM) must be in Range {0} - {1}", MinimumPeakWidth, MaximumPeakWidth));
            }
        }
    }


    [Serializable]
    public class GratingGroovesPerMM : PhysicalProperty
    {
        public static readonly int MinimumAllowedGrovesPerMM = 100;

        public static readonly int MaximumAllowedGrovesPerMM = 5000;

        public GratingGroovesPerMM(int groves_per_mm)
            : base(groves_per_mm, "g/mm")
        {
            ToStringFormatSpecifier = "f0";
        }

        /// <summary>
        /// Converts a line distance in nm to grooves per mm as 1e6 / distance and truncates toward
        /// zero. For example, 833.3 nm gives 1200.048, which becomes 1200.
        /// </summary>
        public static GratingGroovesPerMM FromLineDistance_nm(double lineDistance_nm)
        {
            return new GratingGroovesPerMM((int)(1 / lineDistance_nm * 1000000));
        }

        /// <summary>
        /// Performs no check, so MinimumAllowedGrovesPerMM and MaximumAllowedGrovesPerMM are not
        /// applied here.
        /// </summary>
        protected override void ValidateValueRange_ThrowIfInvalid()
        {
        }

        public static implicit operator int(GratingGroovesPerMM property)
        {
            return (int)property.Value;
        }

        public static implicit operator double(GratingGroovesPerMM property)
        {
            return property.Value;
        }

        public static implicit operator float(GratingGroovesPerMM property)
        {
            return (float)property.Value;
        }

        public double LineDistance_nm
        {
            get { return ToLineDistance_nm(this); }
        }

        public static double ToLineDistance_nm(GratingGroovesPerMM grovesPerMM)
        {
            // Inverts the groove density back to a distance, so 1200 g/mm gives about 833.333 nm.
            return 1000000 / grovesPerMM.Value;
        }
    }

    [Serializable]
    public class GratingGroovesPerMM_Invalid : GratingGroovesPerMM
    {
        /// <summary>
        /// Builds the grating with a density of 0 and skips range validation.
        /// </summary>
        public GratingGroovesPerMM_Invalid()
            : base(0)
        {
        }

        protected override void ValidateValueRange_ThrowIfInvalid()
        {
        }

        /// <summary>
        /// This property hides the base property with new rather than overriding it. NaN is
        /// returned only when the object is accessed through this type, and a reference of the base
        /// type runs the base getter instead.
        /// </summary>
        public new double LineDistance_nm
        {
            get { return double.NaN; }
        }
    }


    [Serializable]
    public class Angle : PhysicalProperty
    {
        public static Angle FromDegrees(double angleDegrees)
        {
            // Degrees are converted to radians before storage, so FromDegrees(180) stores Math.PI.
            return new Angle(angleDegrees * Math.PI / 180);
        }

        public static Angle FromRad(double angleRad)
        {
            return new Angle(angleRad);
        }

        public static Angle Zero
        {
            get { return new Angle(0); }
        }

        /// <summary>
        /// The constructor is private, so angles are created only through FromDegrees, FromRad or
        /// Zero, which keeps the stored unit in radians.
        /// </summary>
        Angle(double aAngleRad)
            : base(aAngleRad, "rad")
        {
        }

        protected override void ValidateValueRange_ThrowIfInvalid()
        {
            // no limit
        }

        public enum DisplayStyle { Rad, Degree }

        public string ToString(DisplayStyle aDisplayStyle = DisplayStyle.Degree)
        {
            switch (aDisplayStyle)
            {
                case DisplayStyle.Rad:
                    return base.ToString();
                case DisplayStyle.Degree:

                    // For example, a stored value of π/2 becomes 90, which prints as "90.0000 °".
                    // The Rad style prints "1.5708 rad" through the base formatter.
                    double angleDegrees = Value * 180 / Math.PI;

                    return angleDegrees.ToStringInvariant("f4") + " °";
                default:
                    throw new NotImplementedException();
            }
        }

        public static Angle operator +(Angle a, Angle b)
        {
            // Adds the radian values with no wrap-around, so two angles of 270° give 540°.
            return new Angle(a.Value + b.Value);
        }

        public static Angle operator -(Angle a, Angle b)
        {
            return new Angle(a.Value - b.Value);
        }
    }
}
