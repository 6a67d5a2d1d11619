/*
 * Fits Gamma, center pixel, Delta and focal length to calibration peaks with a Levenberg-Marquardt
 * least-squares minimizer. Each calibration sample is represented by its index: observed X is
 * 0..n−1 and observed Y is the known emission-line wavelength. The model function uses each index
 * to look up that sample's center wavelength and detected pixel, then predicts the wavelength from
 * the candidate parameters. The per-sample vectors and lists are filled in the constructor, in the
 * enumeration order of the calibration data, and must stay aligned by index.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Optimization;
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.SpectrographService.Contracts;
using static ElvoTra.SpectrographMath.CzernyTurnerCalculationHelper;

namespace ElvoTra.SpectrographMath
{
    public class CzernyTurnerParameter_FitAlgorithm : ISpectrographParameterFitAlgorithm
    {
        protected readonly GratingGroovesPerMM Grating;
        protected readonly CCDPixelsInfos PixelInfos;

        protected Vector<double> IndexVector;
        protected Vector<double> PeakWavelengthVector;
        protected readonly IReadOnlyList<double> CenterWavelengths;
        protected readonly IReadOnlyList<double> DetectedPeakPositions;

        public CzernyTurnerParameter_FitAlgorithm(GratingGroovesPerMM grating,
                                                  CCDPixelsInfos pixelInfos,
                                                  IEnumerable<PeakInfoFromCalibSpectrumBase> calibrationData)
        {
            // An empty set leaves nothing to fit, so null or empty input is rejected before any
            // vectors are built.
            if(calibrationData == null || calibrationData.Count() == 0)
            {
                throw new ArgumentException();
            }
            Grating = grating;
            PixelInfos = pixelInfos;

            IndexVector = GetIndexVectorFromCalibrationData(calibrationData);
            PeakWavelengthVector = GetPeakWavelengthsFromCalibrationData(calibrationData);
            CenterWavelengths = calibrationData.Select(calibData => calibData.SpectrographPosition.CenterWavelength.Value).ToList().AsReadOnly();
            DetectedPeakPositions = calibrationData.Select(calibData => calibData.FoundPeakInfo.FoundAtPixel).ToList().AsReadOnly();
        }
        #region ISpectrographParameterFitAlgorithm
        string ISpectrographParameterFitAlgorithm.FitAlgorithmName => "Simple Czerny Turner Parameter Fit";
        /// <summary>
        /// First guess and bounds come in the shared four-entry order of CzernyTurnerFitParameter.
        /// Parameters not named in ParametersToFit are held at their first-guess values.
        /// </summary>
        SpectrographCalibration_Result ISpectrographParameterFitAlgorithm.GetSpectrographParameterFit(FitParameterConstraints fitConstraints)
        {
            var minimizer = new LevenbergMarquardtMinimizer(
                                            initialMu: 1E-3,
                                            gradientTolerance: 1E-15,
                                            stepTolerance: 1E-15,
                                            functionTolerance: 1E-15,
                                            maximumIterations: -1);
            // The minimizer compares the model output per index with the emission-line wavelengths
            // and minimizes the squared differences.
            var objectiveModel = ObjectiveFunction.NonlinearModel(
                function: this.GetWavelengthFor_FitParameters_And_Indices,
                observedX: IndexVector,
                observedY: PeakWavelengthVector);

            var FixedParameter = GetFixedParameters(fitConstraints.ParametersToFit);
            var mathnetSolverParameter = minimizer.FindMinimum(objectiveModel,
                                                               initialGuess: fitConstraints.FirstGuess.ParameterArray,
                                                               lowerBound: fitConstraints.LowerLimits.ParameterArray,
                                                               upperBound: fitConstraints.UpperLimits.ParameterArray,
                                                               scales: null,
                                                               isFixed: FixedParameter);

            var fittedParameters = new CzernyTurnerFitParameter(mathnetSolverParameter.MinimizingPoint);
            return new CzernyTurnerSpectrograph_CalibrationResult(fittedParameters.Gamma, fittedParameters.CenterPixel, fittedParameters.Delta, fittedParameters.FocalLength);
        }

        /// <summary>
        /// Called by the minimizer for each candidate vector. It builds optical properties and a
        /// pixel converter from that vector, so a changed center pixel shifts every detector
        /// position. Offsets come in µm and are divided by 1000 into the mm the helper expects.
        /// Results are written at position idx, which relies on the indices being 0..n−1 as built
        /// in the constructor.
        /// </summary>
        private Vector<double> GetWavelengthFor_FitParameters_And_Indices(Vector<double> parameters, Vector<double> indices)
        {
            var wavelengthValues = CreateVector.Dense<double>(indices.Count);
            var parameterSet = new CzernyTurnerFitParameter(parameters);
            var CTprops = new CzernyTurnerSpectrographOpticalProperties(parameterSet.FocalLength, parameterSet.Gamma, parameterSet.Delta, Grating);
            IOpticalRangeToPixelConversion pixelConverter = new CCDChip_PixelToDistanceConverter(PixelInfos, parameterSet.CenterPixel);

            indices.ToList().ForEach(idx =>
            {
                var calibrationWavelength = CenterWavelengths[(int)idx];
                var peakPos = DetectedPeakPositions[(int)idx];

                var calculatedWavelength = GetWavelengthAtDetectorPositionForCenterWavelength(pixelConverter.PixelToOpticalPosition_um(peakPos) / 1000d, new Wavelength(calibrationWavelength), CTprops);
                wavelengthValues[(int)idx] = (double)(PhysicalProperty)calculatedWavelength;
            });

            return wavelengthValues;
        }

        /// <summary>
        /// MathNet expects true for held parameters, so the fit-allowed flags are inverted; fitting
        /// only Gamma gives {false, true, true, true}.
        /// </summary>
        private bool[] GetFixedParameters(IEnumerable<FitParameterName> parametersToFit)
            => CzernyTurnerFitParameter.ParameterFitAllowed(parametersToFit.ToHashSet())
                                       .Select(b => false == b)
                                       .ToArray();
        #endregion

        #region Static
        private static Vector<double> GetIndexVectorFromCalibrationData(IEnumerable<PeakInfoFromCalibSpectrumBase> calibrationData)
        {
            // The index values serve as sample identifiers for the model function.
            return CreateVector.DenseOfEnumerable(Enumerable.Range(0, calibrationData.Count()).Select(i => (double)i));
        }

        private static Vector<double> GetPeakWavelengthsFromCalibrationData(IEnumerable<PeakInfoFromCalibSpectrumBase> calibrationData)
        {
            return CreateVector.DenseOfEnumerable(calibrationData.Select(calibData => calibData.EmissionLine.Wavelength.Value));
        }
        #endregion
    }
}
