/*
 * Declares the contracts that the spectrograph math is built on: converting between detector
 * pixels and micrometer positions on the chip, correcting grating rotation and off-axis geometry,
 * and mapping wavelengths to pixels for a given spectrograph position. It also covers running a
 * parameter fit and looking up wavelength-dependent errors. The calibration types take these
 * interfaces as parameters, so a pixel converter and a positioning model are passed in together
 * wherever a pixel, micrometer and wavelength must be related.
 */
using System.Collections.Generic;
using ElvoTra.SpectrographMath;
using ElvoTra.Base;

namespace ElvoTra.SpectrographMath
{
    /// <summary>
    /// Pixel arguments and results are doubles, so fractional peak positions go through unrounded.
    /// Pixels lists the integer pixel indices; calibration code uses its Count() as the pixel count
    /// and its Max() as the last valid index.
    /// </summary>
    public interface IOpticalRangeToPixelConversion
    {
        double PixelToOpticalPosition_um(double aPixel);
        double OpticalPosition_umToPixel(double aPosition_um);
        double OpticalWidth_umToPixels(double aWidth_um);
        IEnumerable<int> Pixels { get; }
    }

    /// <summary>
    /// Each value equals its polynomial order, so FifthOrder is 5 and not the next sequential value
    /// 3.
    /// </summary>
    public enum UHTSRotationCorrectionOrder
    {
        None = 0,
        FirstOrder = 1,
        SecondOrder = 2,
        FifthOrder = 5
    }

    public interface IFitParameterCollection
    {
        double[] ParameterArray { get; }
    }

    public interface IUHTSRotationCorrectionCalculator
    {
        double GetStepperMotorPosition_FromActualGratingRotation(Angle aRotation);
        Angle GetGratingRotation_FromStepperMotorPosition(int aSteps);
    }

    public interface IUHTSOffAxisCorrectionCalculator
    {
        Wavelength GetWavelengthAtDetectorPositionForGratingAngle(double aDetectorPos_mm, Angle aGratingAngle, GratingGroovesPerMM grating, Angle Gamma, int DiffractionOrder);
        Angle GetGratingAngleForWavelengthAtDetectorPosition(Wavelength aWavelength, double aDetectorPos_mm, GratingGroovesPerMM grating, Angle Gamma, int DiffractionOrder);
        double GetDetectorPosition_mm_ForWavelengthAndGratingAngle(Wavelength aWavelength, Angle aGratingAngle, GratingGroovesPerMM grating, Angle Gamma, int DiffractionOrder);
    }

    public interface ISpectrographPositioning
    {
        /// <summary>
        /// The other members come in two forms: some work at the position last set here, and others
        /// take an explicit SpectrographPosition, which lets a recorded position be evaluated again
        /// later.
        /// </summary>
        ElvoTra.SpectrographService.Contracts.SpectrographPosition SetSpectrographPosition(Wavelength aCenterWavelength);

        /// <summary>
        /// This is the inverse question: which center wavelength puts the given wavelength at the
        /// given, possibly fractional, pixel.
        /// </summary>
        Wavelength GetCenterWavelength_ForWavelengthAtPixel(Wavelength aWavelength, double aPixel, IOpticalRangeToPixelConversion PixelToDistanceConverter);
        double GetPixelOfWavelengthAtCurrentPosition(Wavelength aWavelength, IOpticalRangeToPixelConversion PixelToDistanceConverter);
        IEnumerable<Wavelength> GetPixelWavelengthsAtCurrentPosition(IOpticalRangeToPixelConversion PixelToDistanceConverter);

        double GetPixelOfWavelengthForPosition(Wavelength aWavelength, ElvoTra.SpectrographService.Contracts.SpectrographPosition aPosition, IOpticalRangeToPixelConversion PixelToDistanceConverter);

        Wavelength GetWavelengthOfPixelForPosition(double aPixel, ElvoTra.SpectrographService.Contracts.SpectrographPosition aPosition, IOpticalRangeToPixelConversion PixelToDistanceConverter);

        IEnumerable<Wavelength> GetPixelWavelengthsForPosition(ElvoTra.SpectrographService.Contracts.SpectrographPosition aPosition, IOpticalRangeToPixelConversion PixelToDistanceConverter);
    }

    public interface ISpectrographParameterFitAlgorithm
    {
        SpectrographCalibration_Result GetSpectrographParameterFit(FitParameterConstraints fitConstraints);
        string FitAlgorithmName { get; }
    }

    /// <summary>
    /// These are the names of the parameters a spectrograph fit can vary.
    /// </summary>
    public enum FitParameterName
    {
        Gamma, CenterPixel, Delta, FocalLength,
        FieldDistortionSquare, FieldDistortionCubic,
        GratingOffset, FocalLengthLUT, PixelShiftLUT
    }

    public interface IWavelengthDependentErrorLookup
    {
        double LookupValueAt(Wavelength aWavelength);
    }
}
