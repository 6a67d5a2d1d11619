/*
 * Serializable data types for spectrograph calibration: detected peaks, emission-line descriptions
 * for several spectrograph kinds, and per-line deviations between where a line was found and where
 * a calibration puts it. Deviations are computed in three ways: by linear interpolation of a
 * recorded CCD wavelength array, through an ISpectrographPositioning model, or from a
 * fixed-grating polynomial. Each way gives a pixel, a micrometer and a nanometer offset.
 * CenterWavelengthForEmissionLineAtPixel plans calibration measurements. For each line and target
 * chip pixel it asks the calibration service for a grating position, narrows the line's search
 * window to what the chip shows there, and sorts the plan by center wavelength.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.SpectrographMath;

namespace ElvoTra.SpectrographService.Contracts.Calibration
{
    /// <summary>
    /// FoundAtPixel is a fractional pixel index, and all four values are fixed at construction.
    /// </summary>
    [Serializable]
    public class DetectedPeakInfo
    {
        public readonly double FoundAtPixel;
        public readonly double WidthInPixels;
        public readonly double Area;
        public readonly double Height;

        public DetectedPeakInfo(double foundAtPixel, double widthInPixels, double area, double height)
        {
            this.FoundAtPixel = foundAtPixel;
            this.WidthInPixels = widthInPixels;
            this.Area = area;
            this.Height = height;
        }
    }

    [Serializable]
    public abstract class EmissionLineInfoBase
    {
        public readonly string EmissionLineID;
        public readonly Wavelength Wavelength;
        /// <summary>
        /// This is the full width of the search window, centred on Wavelength, with half of it on
        /// each side.
        /// </summary>
        public readonly double SearchRangeNM;
        public readonly bool UseForCalibration;
        public readonly bool UseForVerification;

        public EmissionLineInfoBase(string emissionLineID, Wavelength wavelength, double searchRangeNM, bool useForCalibration, bool useForVerification)
        {
            this.EmissionLineID = emissionLineID;
            this.Wavelength = wavelength;
            this.SearchRangeNM = searchRangeNM;
            this.UseForCalibration = useForCalibration;
            this.UseForVerification = useForVerification;
        }

        /// <summary>
        /// Equality uses only the wavelength value, so two lines with different IDs, flags or
        /// subclasses but the same wavelength compare equal and collapse to one entry in a set or
        /// dictionary.
        /// </summary>
        public override bool Equals(object obj)
        {
            var info = obj as EmissionLineInfoBase;
            if (info == null)
                return false;

            return Wavelength.Value.Equals(info.Wavelength.Value);
        }

        /// <summary>
        /// Hashes the same wavelength value that Equals compares, which keeps hashing consistent
        /// with equality.
        /// </summary>
        public override int GetHashCode()
        {
            return Wavelength.Value.GetHashCode();
        }
    }

    [Serializable]
    public class EmissionLineInfoActon : EmissionLineInfoBase
    {
        public EmissionLineInfoActon(string emissionLineID, Wavelength wavelength, double searchRangeNM, bool useForCalibration, bool useForVerification)
            : base(emissionLineID, wavelength, searchRangeNM, useForCalibration, useForVerification)
        {
        }
    }

    [Serializable]
    public class EmissionLineInfoUHTS : EmissionLineInfoBase
    {
        public readonly bool FixPixelShiftToZero;
        public readonly int FocalLengthGroupIndex;
        public readonly float? TypicalPeakWidthUM;

        public EmissionLineInfoUHTS(string emissionLineID, Wavelength wavelength, double searchRangeNM, bool useForCalibration, bool useForVerification, bool fixPixelShiftToZero, int focalLengthGroupIndex, float? typicalPeakWidthUM)
            : base(emissionLineID, wavelength, searchRangeNM, useForCalibration, useForVerification)
        {
            FixPixelShiftToZero = fixPixelShiftToZero;
            FocalLengthGroupIndex = focalLengthGroupIndex;
            TypicalPeakWidthUM = typicalPeakWidthUM;
        }
    }

    [Serializable]
    public class EmissionLineInfoFixed : EmissionLineInfoBase
    {
        public readonly int PixelPosition;
        public readonly int PixelRange;

        public EmissionLineInfoFixed(string emissionLineID, Wavelength wavelength, double searchRangeNM, bool useForCalibration, bool useForVerification, int pixelPosition, int pixelRange)
            : base(emissionLineID, wavelength, searchRangeNM, useForCalibration, useForVerification)
        {
            PixelPosition = pixelPosition;
            PixelRange = pixelRange;
        }
    }

    public class EmissionLineInfoFixedRaman : EmissionLineInfoFixed
    {
        public readonly double RamanShift;
        public readonly double SignalStrength;

        public EmissionLineInfoFixedRaman(string emissionLineID, Wavelength wavelength, double searchRangeNM, bool useForCalibration, bool useForVerification, int pixelPosition, int pixelRange, double aRamanShift, double aSignalStrength)
            : base(emissionLineID, wavelength, searchRangeNM, useForCalibration, useForVerification, pixelPosition, pixelRange)
        {
            this.RamanShift = aRamanShift;
            this.SignalStrength = aSignalStrength;
        }
    }

    /// <summary>
    /// The constructor is private, so instances come only from the static factories below.
    /// </summary>
    [Serializable]
    public class EvaluatedPeakDeviation
    {
        public readonly string EmissionLineID;
        public readonly Wavelength CenterWavelength;
        public readonly double PixelDeviation;
        public readonly double MicrometerDeviation;
        public readonly double SpectralDeviation_nm;

        private EvaluatedPeakDeviation(string emissionLineId, Wavelength centerWL, double pixel_Deviation, double um_Deviation, double spectral_Deviation_nm)
        {
            this.EmissionLineID = emissionLineId;
            this.CenterWavelength = centerWL;
            this.PixelDeviation = pixel_Deviation;
            this.MicrometerDeviation = um_Deviation;
            this.SpectralDeviation_nm = spectral_Deviation_nm;
        }

        /// <summary>
        /// The found peak's wavelength is read by linear interpolation between neighbouring pixels
        /// of the spectrum's own wavelength array, and the line's nominal wavelength is subtracted
        /// from it. Example: found at pixel 100.5 with Wavelengths[100]=500.0 and [101]=500.2 gives
        /// 500.1, and a line at 500.05 gives +0.05 nm. The pixel and micrometer deviations are
        /// found minus expected, using the ExpectedPeakPosition stored with each peak.
        /// </summary>
        public static IEnumerable<EvaluatedPeakDeviation> GetPeakDeviationFromEvaluatedSpectrum(CalibrationSpectrumBase evaluatedSpectrum, IOpticalRangeToPixelConversion pixelConverter)
        {
            var peakInfos = evaluatedSpectrum.GetPeakInfoForCalibration().ToList();
            // The x values are the pixel indices 0..Count-1, so a fractional FoundAtPixel
            // interpolates between its two neighbouring pixels.
            var wavelengthInterpolator = MathNet.Numerics.Interpolate.Linear(Enumerable.Range(0, evaluatedSpectrum.CCDSpectrum.Wavelengths.Count).Select(x => (double)x), evaluatedSpectrum.CCDSpectrum.Wavelengths);

            return peakInfos.Select(EvaluatedPeakInfo =>
            {
                var deviation_nm = wavelengthInterpolator.Interpolate(EvaluatedPeakInfo.FoundPeakInfo.FoundAtPixel) - EvaluatedPeakInfo.EmissionLine.Wavelength.Value;

                var foundPeakPixelPosition = EvaluatedPeakInfo.FoundPeakInfo.FoundAtPixel;
                var expectedPeakPixelPosition = EvaluatedPeakInfo.ExpectedPeakPosition;
                var pixelDeviation = foundPeakPixelPosition - expectedPeakPixelPosition;

                var foundPeakOpticalPosition_um = pixelConverter.PixelToOpticalPosition_um(foundPeakPixelPosition);
                var expectedPeakOpticalPosition_um = pixelConverter.PixelToOpticalPosition_um(expectedPeakPixelPosition);
                var um_Deviation = foundPeakOpticalPosition_um - expectedPeakOpticalPosition_um;

                return new EvaluatedPeakDeviation(EvaluatedPeakInfo.EmissionLine.EmissionLineID, EvaluatedPeakInfo.SpectrographPosition.CenterWavelength, pixelDeviation, um_Deviation,
                                                  deviation_nm);
            }).ToList();
        }

        /// <summary>
        /// Unlike the spectrum-based factory, this one takes every wavelength and pixel from the
        /// positioning model at the recorded position. It ignores the stored ExpectedPeakPosition
        /// and recomputes the expected pixel from the line's nominal wavelength. All three
        /// deviations are found minus expected.
        /// </summary>
        public static EvaluatedPeakDeviation GetPeakDeviationFromPeakInfo(PeakInfoFromCalibSpectrumBase calibrationPeakInfo, ISpectrographPositioning spectrographPositioning, IOpticalRangeToPixelConversion pixelConverter)
        {
            var wavelengthAtFoundPeakPosition = (double)spectrographPositioning.GetWavelengthOfPixelForPosition(calibrationPeakInfo.FoundPeakInfo.FoundAtPixel, calibrationPeakInfo.SpectrographPosition, pixelConverter);

            var deviation_nm = wavelengthAtFoundPeakPosition - calibrationPeakInfo.EmissionLine.Wavelength.Value;

            // The found pixel comes from mapping the found wavelength back through the same model,
            // so both pixels in the difference come from one model.
            var foundPixelPosition = spectrographPositioning.GetPixelOfWavelengthForPosition(new Wavelength(wavelengthAtFoundPeakPosition), calibrationPeakInfo.SpectrographPosition, pixelConverter);
            var expectedPixelPosition = spectrographPositioning.GetPixelOfWavelengthForPosition(calibrationPeakInfo.EmissionLine.Wavelength, calibrationPeakInfo.SpectrographPosition, pixelConverter);
            var pixelDeviation = foundPixelPosition - expectedPixelPosition;

            var foundPeakOpticalPosition_um = pixelConverter.PixelToOpticalPosition_um(foundPixelPosition);
            var expectedPeakOpticalPosition_um = pixelConverter.PixelToOpticalPosition_um(expectedPixelPosition);
            var um_Deviation = foundPeakOpticalPosition_um - expectedPeakOpticalPosition_um;

            return new EvaluatedPeakDeviation(calibrationPeakInfo.EmissionLine.EmissionLineID, calibrationPeakInfo.SpectrographPosition.CenterWavelength, pixelDeviation, um_Deviation,
                                              deviation_nm);
        }

        /// <summary>
        /// The calibration polynomial maps pixel to wavelength, and its inverse maps wavelength to
        /// pixel. Here the nm and pixel deviations are expected minus found, while the micrometer
        /// deviation is found minus expected.
        /// </summary>
        public static IEnumerable<EvaluatedPeakDeviation> GetPeakDeviationsFromFixedGratingCalibration(CalibrationSpectrumFixedGrating evaluatedSpectrum, FixedGratingSpectrograph_CalibrationResult calibration, IOpticalRangeToPixelConversion pixelConverter)
        {
            // The polynomial's range runs from 0 to the pixel count, for example 0..1024 for 1024
            // pixels.
            var polynomialFunction = new PolynomialFunctionObject(calibration.PolynomialParameters, new DoubleRange(0, pixelConverter.Pixels.Count()));

            // Cast throws InvalidCastException when ToList reaches any peak info that is not a
            // PeakInfoFromCalibSpectrumFixed.
            return evaluatedSpectrum.GetPeakInfoForCalibration().Cast<PeakInfoFromCalibSpectrumFixed>().Select(peakInfo =>
            {
                var pixelPosToPriWlLookup = polynomialFunction.CalculateFunctionValue;
                var pixelPosToSecWlLookup = polynomialFunction.CalculateInverseFunctionValue;

                var deviation_nm = peakInfo.EmissionLine.Wavelength.Value - pixelPosToPriWlLookup(peakInfo.FoundPeakInfo.FoundAtPixel);

                var expectedPixelPos = pixelPosToSecWlLookup(peakInfo.EmissionLine.Wavelength.Value);
                var pixelDeviation = expectedPixelPos - peakInfo.FoundPeakInfo.FoundAtPixel;

                var umDeviation = pixelConverter.PixelToOpticalPosition_um(peakInfo.FoundPeakInfo.FoundAtPixel) -
                                  pixelConverter.PixelToOpticalPosition_um(expectedPixelPos);

                return new EvaluatedPeakDeviation(peakInfo.EmissionLine.EmissionLineID, peakInfo.SpectrographPosition.CenterWavelength, pixelDeviation, umDeviation,
                                                  deviation_nm);
            }).ToList();
        }
    }

    public class EvaluatedCalibrationSpectrumWithPeakDeviation
    {
        public readonly CalibrationSpectrumUHTS Spectrum;
        public readonly EvaluatedPeakDeviation PeakDeviation;

        public EvaluatedCalibrationSpectrumWithPeakDeviation(CalibrationSpectrumUHTS spectrum, EvaluatedPeakDeviation peakDeviation)
        {
            Spectrum = spectrum;
            PeakDeviation = peakDeviation;
        }

        /// <summary>
        /// Spectra without an evaluated peak are dropped. For each remaining spectrum, a base peak
        /// info is built from its line, position, peak and expected pixel and handed to
        /// GetPeakDeviationFromPeakInfo.
        /// </summary>
        public static IEnumerable<EvaluatedCalibrationSpectrumWithPeakDeviation> MakeSpectraWithPeakDeviations(IEnumerable<CalibrationSpectrumUHTS> evaluatedSpectra,
            ISpectrographPositioning spectrographPositioning, IOpticalRangeToPixelConversion pixelConverter)
        {
            return evaluatedSpectra.Where(spectrum => spectrum.EmissionLineInfo.EvaluatedPeakOrNull != null)
                                   .Select(spectrum =>
                                       {
                                           var peakDeviation = EvaluatedPeakDeviation.GetPeakDeviationFromPeakInfo(
                                               new PeakInfoFromCalibSpectrumBase(spectrum.EmissionLineInfo.LineInfo,
                                                                                 spectrum.SpectrographPosition,
                                                                                 spectrum.EmissionLineInfo.EvaluatedPeakOrNull,
                                                                                 spectrum.EmissionLineInfo.ExpectedPixelPosition),
                                               spectrographPositioning, pixelConverter);
                                           return new EvaluatedCalibrationSpectrumWithPeakDeviation(spectrum, peakDeviation);
                                       }).ToList();
        }
    }

    /// <summary>
    /// Both deviation sequences are copied into lists at construction, so the previous and new
    /// calibration results stay fixed even if the source enumerables change.
    /// </summary>
    [Serializable]
    public class SpectrographCalibrationAndPeakDeviations
    {
        public readonly SpectrographCalibration_Result NewCalibrationResult;
        public readonly List<EvaluatedPeakDeviation> DeviationsWithPreviousCalibration;
        public readonly List<EvaluatedPeakDeviation> DeviationsWithNewCalibration;

        public SpectrographCalibrationAndPeakDeviations(SpectrographCalibration_Result newCalibrationResult,
                                                        IEnumerable<EvaluatedPeakDeviation> deviationsWithPreviousCalibration,
                                                        IEnumerable<EvaluatedPeakDeviation> deviationsWithNewCalibration)
        {
            NewCalibrationResult = newCalibrationResult;
            DeviationsWithPreviousCalibration = deviationsWithPreviousCalibration.ToList();
            DeviationsWithNewCalibration = deviationsWithNewCalibration.ToList();
        }
    }

    /// <summary>
    /// Each instance is one planned measurement: the center wavelength that places EmissionLine at
    /// LineAtPixel with this grating, and the pixel window in which to search for its peak.
    /// </summary>
    public class CenterWavelengthForEmissionLineAtPixel
    {
        public readonly Wavelength CenterWavelength;
        public readonly GratingGroovesPerMM Grating;
        public readonly EmissionLineInfoBase EmissionLine;
        public readonly double LineAtPixel;
        public readonly DoubleRange PeakSearchRange_Pixels;

        public CenterWavelengthForEmissionLineAtPixel(Wavelength centerWavelength, GratingGroovesPerMM grating, EmissionLineInfoBase emissionLine, double lineAtPixel, DoubleRange peakSearchRange_Pixels)
        {
            CenterWavelength = centerWavelength;
            Grating = grating;
            EmissionLine = emissionLine;
            LineAtPixel = lineAtPixel;
            PeakSearchRange_Pixels = peakSearchRange_Pixels;
        }

        /// <summary>
        /// The line's own search range (±SearchRangeNM/2) is clipped to a 1000 µm chip window (500
        /// µm on each side of the line pixel), and the result is turned back into pixels. The
        /// method throws if the clipped range no longer covers a 250 µm window (125 µm on each
        /// side). Example: if 1000 µm is 50 pixels and the line is at pixel 512, the outer window
        /// is 487..537. The 250 µm window is 12.5 pixels, giving 506..518 after rounding.
        /// </summary>
        static DoubleRange GetPeakSearchRangeInPixelsForEmissionLine(EmissionLineInfoBase lineInfo, double lineAtCCDPixel, List<Wavelength> ccdChipPixelWavelengths,
                                                                     Grating grating, IOpticalRangeToPixelConversion ccdChipConverter)
        {
            var sizeRulerAreaTooSmallWarning_um = 1000;
            var lineAtChipPixelPlusMinus1mm = ccdChipConverter.OpticalWidth_umToPixels(sizeRulerAreaTooSmallWarning_um);

            var detectSignalRangeInPixel = new DoubleRange(
                Math.Max(0, Math.Round(lineAtCCDPixel - lineAtChipPixelPlusMinus1mm / 2)),
                Math.Min(ccdChipConverter.Pixels.Max(), Math.Round(lineAtCCDPixel + lineAtChipPixelPlusMinus1mm / 2)));

            // Both window ends index the wavelength list directly, so the list must have an entry
            // for every index up to Pixels.Max().
            var detectSignalRangeInWL = new DoubleRange((double)ccdChipPixelWavelengths[(int)detectSignalRangeInPixel.Min], (double)ccdChipPixelWavelengths[(int)detectSignalRangeInPixel.Max]);

            var sizeRulerAreaSearchRange_um = 250;
            var lineAtChipPixelPlusMinus500um = ccdChipConverter.OpticalWidth_umToPixels(sizeRulerAreaSearchRange_um);

            var peakCutOutRangeInPixel = new DoubleRange(
                Math.Max(0, Math.Round(lineAtCCDPixel - lineAtChipPixelPlusMinus500um / 2)),
                Math.Min(ccdChipConverter.Pixels.Max(), Math.Round(lineAtCCDPixel + lineAtChipPixelPlusMinus500um / 2)));
            var peakCutOutRangeInWL = new DoubleRange((double)ccdChipPixelWavelengths[(int)peakCutOutRangeInPixel.Min], (double)ccdChipPixelWavelengths[(int)peakCutOutRangeInPixel.Max]);

            var searchRange = new DoubleRange((double)lineInfo.Wavelength - lineInfo.SearchRangeNM / 2, (double)lineInfo.Wavelength + lineInfo.SearchRangeNM / 2);

            var adjustedPeakSearchRange = new DoubleRange(Math.Max(detectSignalRangeInWL.Min, searchRange.Min), Math.Min(detectSignalRangeInWL.Max, searchRange.Max));

            // Each bound becomes the first pixel whose wavelength reaches it, which relies on
            // wavelengths increasing with pixel index. First throws InvalidOperationException if
            // no pixel reaches the bound.
            var minPixel = ccdChipPixelWavelengths.Select((wl, index) => new { wl, index }).First(x => x.wl.Value >= adjustedPeakSearchRange.Min).index;
            var maxPixel = ccdChipPixelWavelengths.Select((wl, index) => new { wl, index }).First(x => x.wl.Value >= adjustedPeakSearchRange.Max).index;

            var adjustedPeakSearchRangeInPixels = new DoubleRange(minPixel, maxPixel);


            // The 0.001 nm tolerance absorbs rounding. Any larger shortfall on either side means
            // the search range is narrower than the 250 µm area around the line, and the whole
            // plan is aborted.
            if (adjustedPeakSearchRange.Min - peakCutOutRangeInWL.Min > 0.001 || peakCutOutRangeInWL.Max - adjustedPeakSearchRange.Max > 0.001)
            {
                throw new Exception(String.Format(
                    "Peak-Search Range {0}-{1} nm for Emission Line {2} is considered too small for a {3} Grating.",
                    adjustedPeakSearchRange.Min, adjustedPeakSearchRange.Max, lineInfo.Wavelength, grating.GroovesPerMM));
            }
            return adjustedPeakSearchRangeInPixels;
        }

        /// <summary>
        /// Produces one entry for every pair of emission line and chip position, so 2 lines and 3
        /// positions give 6 entries. The service calls are awaited one after another. OrderBy is
        /// stable, so entries with equal center wavelengths keep their line-then-pixel order.
        /// </summary>
        public static async Task<IEnumerable<CenterWavelengthForEmissionLineAtPixel>> GetCalibrationPositions(IEnumerable<double> LinePositionsOnChip,
                                                                                                              IEnumerable<EmissionLineInfoBase> emissionLines,
                                                                                                              Grating grating, ISpectrographCalibration spectrographCalibration,
                                                                                                              IOpticalRangeToPixelConversion ccdChipConverter)
        {
            var cwlForEmissionsLines = new List<CenterWavelengthForEmissionLineAtPixel>();
            foreach (var lineinfo in emissionLines)
            {
                foreach (var ccdPixel in LinePositionsOnChip)
                {
                    // This asks for the grating position that puts this line's wavelength at
                    // ccdPixel. The pixel wavelengths at that position then drive the window
                    // conversion.
                    var gratingPosition = await spectrographCalibration.GetGratingPosition_ForWavelengthAtPixel(lineinfo.Wavelength, grating, ccdPixel);
                    var ccdChipPixelWavelengths = await spectrographCalibration.GetPixelWavelengthsForPosition(gratingPosition);
                    var adjustedPeakSearchRangeInPixels = GetPeakSearchRangeInPixelsForEmissionLine(lineinfo, ccdPixel, ccdChipPixelWavelengths, grating, ccdChipConverter);
                    cwlForEmissionsLines.Add(new CenterWavelengthForEmissionLineAtPixel(gratingPosition.SpectrographPosition.CenterWavelength,
                                                                                        grating.GroovesPerMM, lineinfo, ccdPixel, adjustedPeakSearchRangeInPixels));
                }
            }
            return cwlForEmissionsLines.OrderBy(cwl => cwl.CenterWavelength.Value).ToList();
        }
    }
}
