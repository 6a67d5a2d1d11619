/*
 * Writes a snapshot of a UHTS spectrograph calibration to a stream as JSON and reads it back. The
 * snapshot holds the calibration parameters, the last result, the spectrograph info, the CCD pixel
 * info, the grating and the calibration spectra. StoreRawCalibrationData narrows its base-typed
 * inputs to the UHTS types and builds a CalibrationRawData_Record, whose constructor turns the
 * nested domain objects into flat *_Record classes of numbers and lists.
 * DataContractJsonSerializer then writes that graph, and ReadRawCalibrationData reads the same
 * type back. GetSpectra turns the stored spectrum records back into CalibrationSpectrumUHTS
 * objects, so a saved calibration can be reproduced from its raw inputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using ElvoTra.Base;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
    /// <summary>
    /// Static helpers that serialize and deserialize CalibrationRawData_Record and derive a name
    /// from a calibration group; GetSpectra is an extension method on the record.
    /// </summary>
    public static class CalibrationDataDebugHelper
    {
        /// <summary>
        /// Writes nothing and returns silently unless the parameters, info and grating are all of
        /// their UHTS subtypes. The stream is written from its current position and is left open
        /// for the caller.
        /// </summary>
        public static void StoreRawCalibrationData(Stream stream,
            CalibrationRelevantParametersBase aCalibrationRelevantParameter,
            SpectrographCalibration_Result lastCalibrationResult, Grating grating, CCDPixelsInfos pixelInfos,
            SpectrographInfoBase spectrographInfo, List<CalibrationSpectrumBase> calibrationSpectra)
        {
            var calibrationParameter = aCalibrationRelevantParameter as CalibrationRelevantParameters_UHTS;
            // A result that is null or not a UHTSSpectrograph_CalibrationResult becomes null here
            // and is stored as LastCalibrationOrNull = null rather than stopping the write.
            var calibrationResult = lastCalibrationResult as UHTSSpectrograph_CalibrationResult;
            var uhtsInfo = spectrographInfo as UHTSInfo;
            var uhtsGrating = grating as UHTSGrating;

            // The `as` cast turns spectra of any other type into null, and NotNull is applied to
            // that sequence before it becomes the list handed to the record.
            var ccdSpectrumList = calibrationSpectra
                .Select(x => x as CalibrationSpectrumUHTS)
                .NotNull()
                .ToList();

            // calibrationResult is left out of this check on purpose, because the record
            // constructor accepts a null last calibration.
            if (calibrationParameter == null ||
                uhtsInfo == null ||
                uhtsGrating == null)
            {
                return;
            }

            var data_record = new CalibrationRawData_Record(calibrationParameter, calibrationResult, uhtsInfo,
                pixelInfos, uhtsGrating, ccdSpectrumList);
            // The serializer is built for the record's runtime type, which must match the type
            // ReadRawCalibrationData passes in for the JSON to round-trip.
            var serializer = new DataContractJsonSerializer(data_record.GetType());

            serializer.WriteObject(stream, data_record);
        }

        /// <summary>
        /// Expects the stream to hold the JSON written by StoreRawCalibrationData; the result of
        /// ReadObject is cast straight to the record type.
        /// </summary>
        public static CalibrationRawData_Record ReadRawCalibrationData(Stream stream)
        {
            var serializer = new DataContractJsonSerializer(typeof(CalibrationRawData_Record));

            return (CalibrationRawData_Record)serializer.ReadObject(stream);
        }

        /// <summary>
        /// Joins the spectrograph type, group name and groove value with underscores, for example
        /// type X, group G and 1200 grooves give "X_G_1200"; no extension is added.
        /// </summary>
        public static string FileNameFromCalibrationGroup(CalibrationGroup group)
        {
            return $"{group.SpectrographType}_{group.GroupName}_{group.GratingGrooves.Value}";
        }

        /// <summary>
        /// Rebuilds one spectrum per stored record in stored order and returns them typed as the
        /// base class, ready to hand back to calibration code.
        /// </summary>
        public static List<CalibrationSpectrumBase> GetSpectra(this CalibrationRawData_Record rawData)
        {
            return rawData.CalibrationSpectra.Select(
                x => x.ToCalibrationSpectrumUHTS()
            ).ToList();
        }
    }

    /// <summary>
    /// Top-level serialized graph. Because it is [Serializable] without a DataContract attribute,
    /// DataContractJsonSerializer writes and restores its fields directly, readonly ones included,
    /// without running the constructor.
    /// </summary>
    [Serializable]
    public class CalibrationRawData_Record
    {
        public readonly CalibrationRelevantParameters_UHTS CalibrationParameters;
        /// <summary>
        /// Null when no previous UHTS calibration result was passed in.
        /// </summary>
        public readonly UHTSSpectrograph_CalibrationResult_Record LastCalibrationOrNull;
        public readonly UHTSInfo UHTSInfo;
        public readonly CCDPixelInfo_Record CCDInfo;
        public readonly UHTSGrating Grating;
        public readonly List<UHTSCalibrationSpectrum_Record> CalibrationSpectra;

        public CalibrationRawData_Record(CalibrationRelevantParameters_UHTS calibrationParameter,
            UHTSSpectrograph_CalibrationResult lastCalibration_orNull,
            UHTSInfo uhtsInfo, CCDPixelsInfos ccdInfo, UHTSGrating grating,
            IEnumerable<CalibrationSpectrumUHTS> calibrationSpectra)
        {
            CalibrationParameters = calibrationParameter;
            LastCalibrationOrNull = lastCalibration_orNull != null
                ? new UHTSSpectrograph_CalibrationResult_Record(lastCalibration_orNull)
                : null;
            UHTSInfo = uhtsInfo;
            // The pixel info is converted without a null check, so a null ccdInfo fails inside
            // CCDPixelInfo_Record.
            CCDInfo = new CCDPixelInfo_Record(ccdInfo);
            Grating = grating;
            // Each spectrum is converted once, in input order, into its serializable record.
            CalibrationSpectra =
                calibrationSpectra.Select(x => new UHTSCalibrationSpectrum_Record(x)).ToList();
        }
    }

    [Serializable]
    public class CCDPixelInfo_Record
    {
        public readonly double PixelWidth;
        public readonly int NrOfPixels;

        /// <summary>
        /// Keeps only the pixel width taken from PixelWidth_um and the number of X pixels.
        /// </summary>
        public CCDPixelInfo_Record(CCDPixelsInfos ccdPixels)
            : this(ccdPixels.PixelWidth_um, ccdPixels.NumberOfXPixels)
        {
        }

        private CCDPixelInfo_Record(double pixelWidth, int nrOfPixels)
        {
            PixelWidth = pixelWidth;
            NrOfPixels = nrOfPixels;
        }
    }

    [Serializable]
    public class UHTSCalibrationSpectrum_Record
    {
        public readonly CCDSpectrum_Record CCDSpectrum;
        public readonly System.TimeSpan IntegrationTime;
        public readonly UHTSSpectrographPosition_Record SpectrographPosition;
        public readonly EmissionLineUHTSInfo_Record EmissionLineInfo;

        /// <summary>
        /// Converts the CCD spectrum, the position and the emission line info each into its own
        /// record; the integration time is kept as is.
        /// </summary>
        public UHTSCalibrationSpectrum_Record(CalibrationSpectrumUHTS calibrationSpectrum)
            : this(new CCDSpectrum_Record(calibrationSpectrum.CCDSpectrum),
                calibrationSpectrum.IntegrationTime,
                new UHTSSpectrographPosition_Record(calibrationSpectrum.SpectrographPosition),
                new EmissionLineUHTSInfo_Record(calibrationSpectrum.EmissionLineInfo))
        {
        }

        private UHTSCalibrationSpectrum_Record(CCDSpectrum_Record ccdSpectrum,
            System.TimeSpan integrationTime,
            UHTSSpectrographPosition_Record spectrographPosition,
            EmissionLineUHTSInfo_Record emissionLineInfo)
        {
            CCDSpectrum = ccdSpectrum;
            IntegrationTime = integrationTime;
            SpectrographPosition = spectrographPosition;
            EmissionLineInfo = emissionLineInfo;
        }

        /// <summary>
        /// Reverses the record conversion. The wavelength, the search range and the peak are
        /// rebuilt from their stored plain values, and null is passed as the last constructor
        /// argument.
        /// </summary>
        public CalibrationSpectrumBase ToCalibrationSpectrumUHTS()
        {
            // Returns null when no peak was evaluated; otherwise it copies pixel, width, area and
            // height into a new DetectedPeakInfo.
            DetectedPeakInfo CreatePeakInfo()
            {
                if (EmissionLineInfo.EvaluatedPeakOrNull == null)
                {
                    return null;
                }

                return new DetectedPeakInfo(EmissionLineInfo.EvaluatedPeakOrNull.FoundAtPixel,
                    EmissionLineInfo.EvaluatedPeakOrNull.WidthInPixels, EmissionLineInfo.EvaluatedPeakOrNull.Area,
                    EmissionLineInfo.EvaluatedPeakOrNull.Height);
            }

            CCDSpectrumWithWavelengths CreateCCDSpectrum()
            {
                return new CCDSpectrumWithWavelengths(CCDSpectrum.Wavelengths, CCDSpectrum.CCDCounts);
            }

            UHTSSpectrographPosition CreateSpectrographPosition()
            {
                // The stored double is wrapped back into a Wavelength, reversing the
                // PhysicalProperty-to-double conversion done when the record was built.
                return new UHTSSpectrographPosition(new Wavelength(SpectrographPosition.CenterWavelength),
                            SpectrographPosition.StepperPosition);
            }
            
            return new CalibrationSpectrumUHTS(CreateCCDSpectrum(),
                IntegrationTime,
                CreateSpectrographPosition(),
                EmissionLineForCalibration.EmissionLineForUHTSCalibration(EmissionLineInfo.LineInfo,
                    EmissionLineInfo.ExpectedPixelPosition,
                    new DoubleRange(EmissionLineInfo.PeakSearchRange_Start, EmissionLineInfo.PeakSearchRange_End)),
                CreatePeakInfo(), null);
        }
    }

    [Serializable]
    public class EmissionLineUHTSInfo_Record
    {
        public readonly EmissionLineInfoUHTS LineInfo;
        public readonly double ExpectedPixelPosition;
        public readonly double PeakSearchRange_Start;
        public readonly double PeakSearchRange_End;
        /// <summary>
        /// Stored as the DetectedPeakInfo object itself rather than as a flattened record.
        /// </summary>
        public readonly DetectedPeakInfo EvaluatedPeakOrNull;

        /// <summary>
        /// The explicit cast throws InvalidCastException if LineInfo is a non-null object of
        /// another type, so only UHTS emission lines can be recorded.
        /// </summary>
        public EmissionLineUHTSInfo_Record(EmissionLineForCalibration calibrationSpectrum)
            : this((EmissionLineInfoUHTS)calibrationSpectrum.LineInfo, calibrationSpectrum.ExpectedPixelPosition,
                calibrationSpectrum.PeakSearchRange.Min,
                calibrationSpectrum.PeakSearchRange.Max, calibrationSpectrum.EvaluatedPeakOrNull)
        {
        }

        private EmissionLineUHTSInfo_Record(EmissionLineInfoUHTS lineInfo, double expectedPixelPosition,
            double peakSearchRange_Start,
            double peakSearchRange_End, DetectedPeakInfo evaluatedPeakOrNull)
        {
            LineInfo = lineInfo;
            ExpectedPixelPosition = expectedPixelPosition;
            PeakSearchRange_Start = peakSearchRange_Start;
            PeakSearchRange_End = peakSearchRange_End;
            EvaluatedPeakOrNull = evaluatedPeakOrNull;
        }
    }

    [Serializable]
    public class UHTSSpectrographPosition_Record
    {
        public readonly double CenterWavelength;
        public readonly int StepperPosition;

        public UHTSSpectrographPosition_Record(UHTSSpectrographPosition position)
            : this((double)(PhysicalProperty)((SpectrographPosition)position).CenterWavelength, position.StepperPosition)
        {
        }

        private UHTSSpectrographPosition_Record(double centerWavelength, int stepperPosition)
        {
            CenterWavelength = centerWavelength;
            StepperPosition = stepperPosition;
        }
    }

    [Serializable]
    public class CCDSpectrum_Record
    {
        /// <summary>
        /// ToList in the private constructor puts the wavelengths in a new list, so later changes
        /// to the source sequence do not reach the record.
        /// </summary>
        public readonly List<double> Wavelengths; 
        /// <summary>
        /// Filled from ToList as well, but declared as IEnumerable, so readers see only a sequence.
        /// </summary>
        public readonly IEnumerable<float> CCDCounts;

        public CCDSpectrum_Record(CCDSpectrumWithWavelengths spectrum)
            : this(spectrum.Wavelengths, spectrum.CCDCounts)
        {
        }

        private CCDSpectrum_Record(IEnumerable<double> wavelengths, IEnumerable<float> ccdCounts)
        {
            Wavelengths = wavelengths.ToList();
            CCDCounts = ccdCounts.ToList();
        }
    }

    [Serializable]
    public class UHTSSpectrograph_CalibrationResult_Record
    {
        public readonly CzernyTurner_CalibrationResult_Record CzernyTurner;
        public readonly FieldDistortionError_Record FieldDistortion;
        public readonly double GratingStepOffset;
        public readonly List<SinusCorrectionParameter_Record> SineCorrection;
        public readonly List<WavelengthDependentValue_Record> FocalLengthLUT;
        public readonly List<WavelengthDependentValue_Record> PixelShiftLUT;
        public readonly UHTSEEPROM_CalibrationResult_Record EEPROMValues;

        /// <summary>
        /// Flattens each calibration part into its record. A null EEPROMValuesOrNull stays null,
        /// and the three sequences are turned into lists in the private constructor.
        /// </summary>
        public UHTSSpectrograph_CalibrationResult_Record(UHTSSpectrograph_CalibrationResult calibration)
            : this(new CzernyTurner_CalibrationResult_Record(calibration.CTCalibration),
                new FieldDistortionError_Record(calibration.FieldDistortionCorrection), calibration.GratingStepOffset,
                calibration.SineErrorCorrection.Select(x => new SinusCorrectionParameter_Record(x)),
                calibration.FocalLengthLUT.Select(x => new WavelengthDependentValue_Record(x)),
                calibration.PixelShiftLUT.Select(x => new WavelengthDependentValue_Record(x)),
                calibration.EEPROMValuesOrNull != null
                    ? new UHTSEEPROM_CalibrationResult_Record(calibration.EEPROMValuesOrNull)
                    : null)
        {
        }

        private UHTSSpectrograph_CalibrationResult_Record(CzernyTurner_CalibrationResult_Record czernyTurner,
            FieldDistortionError_Record fieldDistortion, double gratingStepOffset,
            IEnumerable<SinusCorrectionParameter_Record> sineCorrection,
            IEnumerable<WavelengthDependentValue_Record> focalLengthLUT,
            IEnumerable<WavelengthDependentValue_Record> pixelShiftLUT,
            UHTSEEPROM_CalibrationResult_Record eEPROMValues)
        {
            CzernyTurner = czernyTurner;
            FieldDistortion = fieldDistortion;
            GratingStepOffset = gratingStepOffset;
            SineCorrection = sineCorrection.ToList();
            FocalLengthLUT = focalLengthLUT.ToList();
            PixelShiftLUT = pixelShiftLUT.ToList();
            EEPROMValues = eEPROMValues;
        }
    }

    /// <summary>
    /// Gamma and Delta are stored as plain doubles converted through PhysicalProperty, while
    /// CenterPixel and FocalLength are copied directly.
    /// </summary>
    [Serializable]
    public class CzernyTurner_CalibrationResult_Record
    {
        public readonly double Gamma;
        public readonly double CenterPixel;
        public readonly double Delta;
        public readonly double FocalLength;

        public CzernyTurner_CalibrationResult_Record(CzernyTurnerSpectrograph_CalibrationResult calibration)
            : this((double)(PhysicalProperty)calibration.Gamma, calibration.CenterPixel,
                (double)(PhysicalProperty)calibration.Delta, calibration.FocalLength)
        {
        }

        private CzernyTurner_CalibrationResult_Record(double gamma, double centerPixel,
            double delta, double focalLength)
        {
            Gamma = gamma;
            CenterPixel = centerPixel;
            Delta = delta;
            FocalLength = focalLength;
        }
    }

    [Serializable]
    public class FieldDistortionError_Record
    {
        public readonly double SquareFactor;
        public readonly double CubicFactor;

        /// <summary>
        /// Keeps only the square and cubic factors of the field distortion.
        /// </summary>
        public FieldDistortionError_Record(FieldDistortionError calibration)
            : this(calibration.SquareFactor, calibration.CubicFactor)
        {
        }

        private FieldDistortionError_Record(double squareFactor, double cubicFactor)
        {
            SquareFactor = squareFactor;
            CubicFactor = cubicFactor;
        }
    }

    [Serializable]
    public class UHTSEEPROM_CalibrationResult_Record
    {
        public readonly CzernyTurner_CalibrationResult_Record CzernyTurner;
        public readonly double GratingOffsetRad;
        public readonly SinusCorrectionParameter_Record SineCorrection;

        /// <summary>
        /// Holds the EEPROM variant of the Czerny-Turner values, the grating offset and a single
        /// sine correction, unlike the list kept in the full result.
        /// </summary>
        public UHTSEEPROM_CalibrationResult_Record(UHTSSpectrograph_EEPROM_CalibrationResult calibration)
            : this(new CzernyTurner_CalibrationResult_Record(calibration.CTCalibration), calibration.GratingOffsetRad,
                new SinusCorrectionParameter_Record(calibration.SinusCorrection))
        {
        }

        private UHTSEEPROM_CalibrationResult_Record(CzernyTurner_CalibrationResult_Record czernyTurner,
            double gratingOffsetRad, SinusCorrectionParameter_Record sineCorrection)
        {
            CzernyTurner = czernyTurner;
            GratingOffsetRad = gratingOffsetRad;
            SineCorrection = sineCorrection;
        }
    }

    [Serializable]
    public class SinusCorrectionParameter_Record
    {
        public readonly double Amplitude;
        public readonly double Phase;

        /// <summary>
        /// The meaning of Phase depends on the source: this constructor stores Phase_Rad, while the
        /// SineParameter one stores Phase_Steps.
        /// </summary>
        public SinusCorrectionParameter_Record(SinusError_EEPROMImplementation calibration)
            : this(calibration.Amplitude_Rad, calibration.Phase_Rad)
        {
        }

        public SinusCorrectionParameter_Record(SineParameter sineParam)
            : this(sineParam.Amplitude_Rad, sineParam.Phase_Steps)
        {
        }

        private SinusCorrectionParameter_Record(double amplitude, double phase)
        {
            Amplitude = amplitude;
            Phase = phase;
        }
    }

    [Serializable]
    public class WavelengthDependentValue_Record
    {
        public readonly double Wavelength;
        public readonly double Value;

        /// <summary>
        /// The wavelength is stored as a double converted through PhysicalProperty, paired with its
        /// value, as one entry of a lookup table.
        /// </summary>
        public WavelengthDependentValue_Record(WavelengthDependentValue wlDepVal)
            : this((double)(PhysicalProperty)wlDepVal.Wavelength, wlDepVal.Value)
        {
        }

        private WavelengthDependentValue_Record(double wavelength, double value)
        {
            Wavelength = wavelength;
            Value = value;
        }
    }
}
