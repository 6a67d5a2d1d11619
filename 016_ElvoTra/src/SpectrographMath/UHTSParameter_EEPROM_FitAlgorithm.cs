/*
 * Fits Czerny-Turner parameters, a grating offset in radians and a sine error to calibration
 * peaks, using a bounded Levenberg-Marquardt minimizer. The constructor keeps one stepper position
 * per calibration entry. That list is read by the same index as the base class's peak-wavelength
 * and detected-pixel vectors, so all three must stay in the same order. Each model evaluation
 * decodes the parameter vector and builds a fresh rotation correction. It then applies a
 * tilted-focal-plane angle and the grating equation to predict one wavelength per requested index.
 */
using MathNet.Numerics.Optimization;
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrographMath
{
    public class UHTSParameter_EEPROM_FitAlgorithm : CzernyTurnerParameter_FitAlgorithm, ISpectrographParameterFitAlgorithm
    {
        private readonly UHTSRotationSteps RotationSteps;
        /// <summary>
        /// One entry per calibration item, in input order; the model indexes it with the same index
        /// it uses for PeakWavelengthVector and DetectedPeakPositions.
        /// </summary>
        private readonly IReadOnlyList<int> StepperMotorPositions;
        private readonly UHTSRotationCorrectionOrder SineCorrectionOrder;
        /// <summary>
        /// Null makes the model use the EEPROM sine correction; otherwise the harmonic drive
        /// correction is built from the fitted offset and these factors.
        /// </summary>
        private readonly HarmonicDriveCorrectionParameter HarmonicDriveParameters;

        ///<param name="harmonicDriveCorrectionParams_OrNull"> if null, Transmissionfactor is NA </param>
        public UHTSParameter_EEPROM_FitAlgorithm(GratingGroovesPerMM grating, UHTSRotationSteps rotationSteps, UHTSRotationCorrectionOrder sineCorrectionOrder, HarmonicDriveCorrectionParameter harmonicDriveCorrectionParams_OrNull, CCDPixelsInfos pixelInfos, IEnumerable<PeakInfoFromCalibSpectrumUHTS> calibrationData)
            : base(grating, pixelInfos, calibrationData)
        {
            // A single non-UHTS position rejects the whole set before any field is assigned.
            if (calibrationData.Any(data => !(data.SpectrographPosition is UHTSSpectrographPosition)))
            {
                throw new ArgumentException("all calibrationData must have UHTSSpectrographPositions");
            }

            RotationSteps = rotationSteps;
            SineCorrectionOrder = sineCorrectionOrder;
            HarmonicDriveParameters = harmonicDriveCorrectionParams_OrNull;
            // Materialized once, so the many model evaluations during a fit index a fixed list.
            StepperMotorPositions = calibrationData.Select(x => x.UHTSPos.StepperPosition).ToList().AsReadOnly();
        }

        string ISpectrographParameterFitAlgorithm.FitAlgorithmName
        {
            get { return "UHTS Parameter Fit for UHTS-EEPROM Values"; }
        }

        SpectrographCalibration_Result ISpectrographParameterFitAlgorithm.GetSpectrographParameterFit(FitParameterConstraints fitConstraints)
        {
            UHTSFitParameter_EEPROM aFirstGuessParameter = (UHTSFitParameter_EEPROM)fitConstraints.FirstGuess;
            double[] lowerLimitArray = fitConstraints.LowerLimits.ParameterArray;
            double[] upperLimitArray = fitConstraints.UpperLimits.ParameterArray;
            double[] firstGuessArray = fitConstraints.FirstGuess.ParameterArray;
            // The allowed-to-fit flags are inverted, because the minimizer expects true for a
            // parameter it must hold at its first-guess value.
            bool[] constantParameters = GetFixedParameters(aFirstGuessParameter, fitConstraints.ParametersToFit.ToList(), SineCorrectionOrder);

            // The model is evaluated at IndexVector and its output is compared element by element
            // with PeakWavelengthVector.
            IObjectiveModel objectiveModel = ObjectiveFunction.NonlinearModel(GetWavelengthFor_FitParameters_And_Indices, IndexVector, PeakWavelengthVector);

            LevenbergMarquardtMinimizer aLevenbergMarquardtMinimizer = new LevenbergMarquardtMinimizer();
            // The null argument means no parameter scaling; the bounds and the fixed flags use the
            // same layout as firstGuessArray.
            var fitResult = aLevenbergMarquardtMinimizer.FindMinimum(objectiveModel, firstGuessArray, lowerLimitArray, upperLimitArray, null, constantParameters);
            var minimizingPoint = fitResult.MinimizingPoint;
            // The minimizing point is decoded with the same layout as the first guess.
            var fittedParameters = new UHTSFitParameter_EEPROM(minimizingPoint);

            var solutionParameter = fittedParameters;

            return new UHTSSpectrograph_EEPROM_CalibrationResult(
                new CzernyTurnerSpectrograph_CalibrationResult(
                    solutionParameter.Gamma,
                    solutionParameter.CenterPixel,
                    solutionParameter.Delta,
                    solutionParameter.FocalLength),
                solutionParameter.GratingOffsetRad,
                solutionParameter.SinusError);
        }

        private MathNet.Numerics.LinearAlgebra.Vector<double> GetWavelengthFor_FitParameters_And_Indices(MathNet.Numerics.LinearAlgebra.Vector<double> parameters, MathNet.Numerics.LinearAlgebra.Vector<double> indices)
        {
            // The output has one slot per requested index and is filled in the order the indices
            // arrive.
            var wavelengthValues = MathNet.Numerics.LinearAlgebra.CreateVector.Dense<double>(indices.Count);

            UHTSFitParameter_EEPROM fp = new UHTSFitParameter_EEPROM(parameters);

            IUHTSRotationCorrectionCalculator rotationCorrection;
            if (HarmonicDriveParameters == null)
            {
                var rotationCorrectionParams_OrNull = new UHTSRotationCorrectionParameters_EEPROMImplementation(fp.GratingOffsetRad, RotationSteps, fp.SinusError);
                rotationCorrection = new UHTS_GratingRotation_Correction_EEPROMImplementation(rotationCorrectionParams_OrNull);
            }
            else
            {
                // The fitted offset in radians becomes sensor steps as a fraction of a full turn:
                // 0.01 rad with 10000 steps per turn gives 0.01 / 2π × 10000 ≈ 15.9 steps.
                double gratingOffsetSteps = (fp.GratingOffsetRad / 2 / Math.PI) * HarmonicDriveParameters.RotationSensorParameter.StepsForFullTurn;
                rotationCorrection = new UHTS_GratingRotation_Correction_HarmonicDrive(
                    new HarmonicDriveCorrectionParameter(gratingOffsetSteps, HarmonicDriveParameters.GratingAngleCorrectionFactor, HarmonicDriveParameters.RotationSensorParameter));
            }

            IOpticalRangeToPixelConversion pixelConverter = new CCDChip_PixelToDistanceConverter(PixelInfos, fp.CenterPixel);

            int calculationCounter = 0;
            indices.Select(idx => (int)idx).ToList().ForEach(index =>
            {
                Wavelength aWavelength = new Wavelength(PeakWavelengthVector[index]);

                int correspondingStepperMotorPosition = StepperMotorPositions[index];
                double correspondingRotationAngleRad = (double)(PhysicalProperty)rotationCorrection.GetGratingRotation_FromStepperMotorPosition(correspondingStepperMotorPosition);

                var hdCorrectionImplementation = rotationCorrection as UHTS_GratingRotation_Correction_HarmonicDrive;
                // For harmonic drive, the stored position is converted first and the angle is
                // recomputed from the converted value, replacing the first result.
                if (hdCorrectionImplementation != null)
                {
                    var newUHTSPosition = hdCorrectionImplementation.CalculateStepPositionFromHDPosition(correspondingStepperMotorPosition);

                    correspondingRotationAngleRad = (double)(PhysicalProperty)rotationCorrection.GetGratingRotation_FromStepperMotorPosition((int)newUHTSPosition);
                }

                double pixelNumber = DetectedPeakPositions[index];

                // The position is divided by 1000 to convert it from micrometres.
                double phi_Pixel = pixelConverter.PixelToOpticalPosition_um(pixelNumber) / 1000;
                // Angle of the pixel as seen across a focal plane tilted by Delta: atan(x cosδ /
                // (f + x sinδ)); with δ = 0, x = 1 and f = 100 this gives atan(0.01) ≈ 0.01 rad.
                double phi_2nd = Math.Atan((phi_Pixel * Math.Cos((double)(PhysicalProperty)fp.Delta)) / (fp.FocalLength + phi_Pixel * Math.Sin((double)(PhysicalProperty)fp.Delta)));
                // Grating equation λ = d(sin(θ − γ/2) + sin(θ + γ/2 + φ)); with θ = 0.3, γ = 0, φ
                // = 0 and d = 1000 nm it gives 2000 × sin 0.3 ≈ 591 nm.
                double grating_Lambda_OnPixel = (Grating.LineDistance_nm) * (Math.Sin(correspondingRotationAngleRad - ((double)(PhysicalProperty)fp.Gamma) / 2) + Math.Sin(correspondingRotationAngleRad + ((double)(PhysicalProperty)fp.Gamma) / 2 + phi_2nd));

                // The counter places each result by arrival order, not by the index value, so the
                // indices need not be contiguous.
                wavelengthValues[calculationCounter] = grating_Lambda_OnPixel;
                calculationCounter++;
            });

            return wavelengthValues;
        }

        private static bool[] GetFixedParameters(UHTSFitParameter_EEPROM aFitParameterInstance, IEnumerable<FitParameterName> parametersToFit, UHTSRotationCorrectionOrder sineFitOrder)
        {
            // Same inversion as above: a parameter that is not allowed to fit becomes true, which
            // means held constant.
            return aFitParameterInstance.ParameterFitAllowed(parametersToFit.ToHashSet(), sineFitOrder).Select(b => !b).ToArray();
        }
    }
}
