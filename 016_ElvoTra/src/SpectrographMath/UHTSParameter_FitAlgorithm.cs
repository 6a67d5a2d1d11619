/*
 * Fits Czerny-Turner parameters, a grating step offset, sine correction terms, field distortion,
 * and per-emission-line focal length and pixel shift tables to calibration peaks. It uses a
 * bounded Levenberg-Marquardt minimizer. The parameter vector layout depends on the sine
 * correction order and on the distinct emission line list, so the first guess, the fixed flags and
 * the decoding must all use that same pair. GetSpectrographParameterFit stores the chosen fit
 * names in a field before minimizing. The model reads that field to decide whether every emission
 * line shares one focal length, so the field must be set before the model runs.
 */
using MathNet.Numerics.Optimization;
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectrographMath
{
    public class UHTSParameter_FitAlgorithm : CzernyTurnerParameter_FitAlgorithm, ISpectrographParameterFitAlgorithm
    {
        private readonly UHTSRotationSteps RotationSteps;
        private readonly UHTSRotationCorrectionOrder SineCorrectionOrder;

        /// <summary>
        /// One stepper position per calibration item, in input order, aligned by index with the
        /// base class's peak vectors.
        /// </summary>
        private readonly IReadOnlyList<int> StepperMotorPositions;
        private readonly HarmonicDriveCorrectionParameter HarmonicDriveParameters;

        /// <summary>
        /// Distinct emission lines, in order of first appearance; this order fixes the table layout
        /// inside the parameter vector.
        /// </summary>
        private readonly IReadOnlyList<EmissionLineInfoUHTS> CalibrationEmissionLines;
        /// <summary>
        /// Shared state between the fit entry point and the model; it is replaced at the start of
        /// every fit.
        /// </summary>
        private IReadOnlyList<FitParameterName> CurrentParameterToFit;

        ///<param name="harmonicDriveCorrectionParams_OrNull"> if null, Transmissionfactor is NA </param>
        public UHTSParameter_FitAlgorithm(GratingGroovesPerMM grating, UHTSRotationSteps rotationSteps, UHTSRotationCorrectionOrder sineCorrectionOrder, HarmonicDriveCorrectionParameter harmonicDriveCorrectionParams_OrNull, CCDPixelsInfos pixelInfos, IEnumerable<PeakInfoFromCalibSpectrumUHTS> calibrationData)
            : base(grating, pixelInfos, calibrationData)
        {
            if (calibrationData.Any(data => !(data.SpectrographPosition is UHTSSpectrographPosition)))
            {
                throw new ArgumentException("all calibrationData must have UHTSSpectrographPositions");
            }
            RotationSteps = rotationSteps;
            SineCorrectionOrder = sineCorrectionOrder;
            HarmonicDriveParameters = harmonicDriveCorrectionParams_OrNull;

            StepperMotorPositions = calibrationData.Select(x => x.UHTSPos.StepperPosition).ToList().AsReadOnly();
            // Distinct relies on the emission line type's equality, so equal lines from several
            // calibration items yield one table entry.
            CalibrationEmissionLines = calibrationData.Select(calibData => calibData.EmissionLineUHTS).Distinct().ToList().AsReadOnly();

            // Empty until a fit starts, so a model evaluated earlier uses the per-line focal
            // length table.
            CurrentParameterToFit = new List<FitParameterName>().AsReadOnly();
        }

        string ISpectrographParameterFitAlgorithm.FitAlgorithmName
        {
            get { return "UHTS Parameter Fit with partially fixed Pixel Shift spline"; }
        }
        SpectrographCalibration_Result ISpectrographParameterFitAlgorithm.GetSpectrographParameterFit(FitParameterConstraints fitConstraints)
        {
            // The two focal length options exclude each other, because single mode overwrites the
            // table inside the model.
            if (fitConstraints.ParametersToFit.Contains(FitParameterName.FocalLength) && fitConstraints.ParametersToFit.Contains(FitParameterName.FocalLengthLUT))
            {
                throw new ArgumentException("Either a single Focal Length OR a Focal Length LUT can be fitted !");
            }

            UHTSFitParameter aFirstGuessParameter = (UHTSFitParameter)fitConstraints.FirstGuess;
            double[] lowerLimitArray = fitConstraints.LowerLimits.ParameterArray;
            double[] upperLimitArray = fitConstraints.UpperLimits.ParameterArray;
            double[] firstGuessArray = fitConstraints.FirstGuess.ParameterArray;

            // Must be assigned before FindMinimum, since the model reads it on every evaluation.
            CurrentParameterToFit = fitConstraints.ParametersToFit.ToList().AsReadOnly();

            bool[] constantParameters = GetFixedParameters(aFirstGuessParameter, CurrentParameterToFit, SineCorrectionOrder, CalibrationEmissionLines);

            IObjectiveModel objectiveModel = ObjectiveFunction.NonlinearModel(GetWavelengthFor_FitParameters_And_Indices_WithLookups, IndexVector, PeakWavelengthVector);

            LevenbergMarquardtMinimizer aLevenbergMarquardtMinimizer = new LevenbergMarquardtMinimizer();
            var fitResult = aLevenbergMarquardtMinimizer.FindMinimum(objectiveModel, firstGuessArray, lowerLimitArray, upperLimitArray, null, constantParameters);
            MathNet.Numerics.LinearAlgebra.Vector<double> minimizingPoint = fitResult.MinimizingPoint;

            // Decoded with the same sine order and emission line list that the model uses, so the
            // vector is read in the same layout.
            var fittedParameters = new UHTSFitParameter(minimizingPoint, SineCorrectionOrder, CalibrationEmissionLines);

            var solutionParameter = fittedParameters;

            // The table is reported also when no focal length option is fitted: its entries then
            // keep the first guess, which the model used.
            IEnumerable<WavelengthDependentValue> focalLengthLUT = fittedParameters.GetFocalLengthsForEmissionLineInfos(CalibrationEmissionLines).OrderBy(wlDepVal => wlDepVal.Wavelength.Value).ToList();

            double focalLength;
            if (fitConstraints.ParametersToFit.Contains(FitParameterName.FocalLength))
            {
                // In single mode all entries were forced equal during the fit, so the first
                // entry is taken. The table was sorted by wavelength while the fit used
                // dictionary order, so the value is read in the unsorted order the model used.
                focalLength = fittedParameters.GetFocalLengthsForEmissionLineInfos(CalibrationEmissionLines).First().Value;
            }
            else
            {
                // In table mode the reported single focal length is the mean of the table: entries
                // 100 and 102 give 101.
                focalLength = focalLengthLUT.Average(wlDepVal => wlDepVal.Value);
            }

            // Pixel shift entries are reported sorted by wavelength, the same as the focal length
            // table.
            var PixelShiftLUT = solutionParameter.PixelShiftLUTParameters
                .OrderBy(kvp => kvp.Key.Value)
                .Select(kvp => new WavelengthDependentValue(kvp.Key, kvp.Value))
                .ToList();

            return new UHTSSpectrograph_CalibrationResult(
                ctCalibration: new CzernyTurnerSpectrograph_CalibrationResult(
                        gamma: solutionParameter.Gamma,
                        centerPixel: solutionParameter.CenterPixel,
                        delta: solutionParameter.Delta,
                        focalLength: focalLength),
                fieldDistortionCalibration: solutionParameter.FieldDistortion,
                gratingStepOffset: solutionParameter.GratingOffsetSteps,
                sineErrorCalibrationOrNull: solutionParameter.SineCorrectionParameters,
                focalLengthsCalibration: focalLengthLUT,
                pixelShiftsCalibration: PixelShiftLUT,
                eepromValuesOrNull: null);
        }



        private MathNet.Numerics.LinearAlgebra.Vector<double> GetWavelengthFor_FitParameters_And_Indices_WithLookups(MathNet.Numerics.LinearAlgebra.Vector<double> parameters, MathNet.Numerics.LinearAlgebra.Vector<double> indices)
        {
            var wavelengthValues = MathNet.Numerics.LinearAlgebra.CreateVector.Dense<double>(indices.Count);

            UHTSFitParameter fp = new UHTSFitParameter(parameters, SineCorrectionOrder, CalibrationEmissionLines);

            IUHTSRotationCorrectionCalculator rotationCorrection;
            if (HarmonicDriveParameters == null)
            {
                // Here the offset is fitted directly in steps, unlike the radian offset of the
                // EEPROM fit.
                var rotationCorrectionParams_OrNull = new UHTSRotationCorrectionParameters(fp.GratingOffsetSteps, fp.SineCorrectionParameters);
                rotationCorrection = new UHTS_GratingRotation_Correction(rotationCorrectionParams_OrNull, RotationSteps);
            }
            else
            {
                rotationCorrection = new UHTS_GratingRotation_Correction_HarmonicDrive(
                    new HarmonicDriveCorrectionParameter(fp.GratingOffsetSteps, HarmonicDriveParameters.GratingAngleCorrectionFactor, HarmonicDriveParameters.RotationSensorParameter));
            }

            // The inverse of this distortion is applied to each optical position before the pixel
            // shift is added.
            FieldDistortionFunction fieldDistortion = new FieldDistortionFunction(fp.FieldDistortion);
            IOpticalRangeToPixelConversion pixelConverter = new CCDChip_PixelToDistanceConverter(PixelInfos, fp.CenterPixel);

            IReadOnlyDictionary<Wavelength, double> FocalLengthLUT = fp.GetFocalLengthsForEmissionLineInfos(CalibrationEmissionLines)
                .ToDictionary(wlDepVal => wlDepVal.Wavelength, wlDepVal => wlDepVal.Value);

            // In single mode every line takes the first table value, so only that entry affects
            // the result.
            if (CurrentParameterToFit.Contains(FitParameterName.FocalLength))
            {
                FocalLengthLUT = LUTFromFirstValueOnly(FocalLengthLUT);
            }

            int calculationCounter = 0;
            indices.Select(idx => (int)idx).ToList().ForEach(index =>
            {
                // Used as a key into both tables, so a peak wavelength must equal one of the
                // calibration emission line wavelengths; otherwise the focal length dictionary
                // throws KeyNotFoundException.
                Wavelength aWavelength = new Wavelength(PeakWavelengthVector[index]);

                var uhtsPosition = StepperMotorPositions[index];
                double thetaMot = (double)(PhysicalProperty)rotationCorrection.GetGratingRotation_FromStepperMotorPosition(uhtsPosition);

                // For harmonic drive, the step position is converted and the angle recomputed,
                // replacing the first value.
                var hdCorrectionImplementation = rotationCorrection as UHTS_GratingRotation_Correction_HarmonicDrive;
                if (hdCorrectionImplementation != null)
                {
                    var newUHTSPosition = hdCorrectionImplementation.CalculateStepPositionFromHDPosition(uhtsPosition);

                    thetaMot = (double)(PhysicalProperty)rotationCorrection.GetGratingRotation_FromStepperMotorPosition((int)newUHTSPosition);
                }

                //calculate wavelength
                double pixelNumber = DetectedPeakPositions[index];
                // The position is divided by 1000 to convert it from micrometres.
                double phi_Pixel = pixelConverter.PixelToOpticalPosition_um(pixelNumber) / 1000;
                // The position is undistorted through the inverse field distortion, then offset by
                // this line's fitted pixel shift.
                double phi_PixelShifted = fieldDistortion.CalculateInverseFunctionValue((phi_Pixel)) + fp.PixelShiftLUTParameters[aWavelength];
                // Tilted focal plane angle: atan(x cosδ / (f + x sinδ)), with f taken from this
                // line's focal length entry.
                double phi_2nd = Math.Atan((phi_PixelShifted * Math.Cos((double)(PhysicalProperty)fp.Delta)) / (FocalLengthLUT[aWavelength] + phi_PixelShifted * Math.Sin((double)(PhysicalProperty)fp.Delta)));
                // Grating equation λ = d(sin(θ − γ/2) + sin(θ + γ/2 + φ)); θ = 0.3, γ = 0, φ = 0
                // and d = 1000 nm give ≈ 591 nm.
                double grating_Lambda_OnPixel = (Grating.LineDistance_nm) * (Math.Sin(thetaMot - ((double)(PhysicalProperty)fp.Gamma) / 2) + Math.Sin(thetaMot + ((double)(PhysicalProperty)fp.Gamma) / 2 + phi_2nd));

                // Results are filled by arrival order, so the output lines up with the order of
                // the indices.
                wavelengthValues[calculationCounter] = grating_Lambda_OnPixel;
                calculationCounter++;
            });
            return wavelengthValues;
        }



        private static bool[] GetFixedParameters(UHTSFitParameter aFitParameterInstance, IEnumerable<FitParameterName> parametersToFit, UHTSRotationCorrectionOrder sineCorrectionOrder, IEnumerable<EmissionLineInfoUHTS> emissionLineInfos)
        {
            // The emission lines decide how many table entries exist; the flags are inverted so
            // that true means held constant.
            return aFitParameterInstance.ParameterFitAllowed(parametersToFit.ToHashSet(), sineCorrectionOrder, emissionLineInfos).Select(b => !b).ToArray();
        }

        private static IReadOnlyDictionary<Wavelength, double> LUTFromFirstValueOnly(IReadOnlyDictionary<Wavelength, double> aLUT)
        {
            // Every key gets the value of the dictionary's first enumerated entry: {500: 100.2,
            // 600: 100.5} becomes {500: 100.2, 600: 100.2} when 500 comes first.
            return aLUT.ToDictionary(kvp => kvp.Key, kvp => aLUT.First().Value);
        }
    }
}
