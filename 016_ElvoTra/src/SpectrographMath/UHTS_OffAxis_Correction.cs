/*
 * Relates wavelength, grating angle and detector position for an off-axis detector. It uses the
 * grating equation with deviation angle Gamma and the diffraction order, plus a detector angle
 * sigma from atan(position / focal length). Focal length and pixel shift are wavelength-dependent
 * lookups, and field distortion maps between distorted and undistorted detector positions.
 * Wavelength and grating angle are found by bisection, because sigma depends on the unknown
 * wavelength or the unknown angle sits inside two sines; detector position is computed in closed
 * form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.RootFinding;
using ElvoTra.Base;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrographMath
{
	public class UHTS_OffAxis_Correction : IUHTSOffAxisCorrectionCalculator
	{
		/// <summary>
		/// Bisection bracket for the wavelength solver; the root must lie between these bounds,
		/// with a sign change across them.
		/// </summary>
		private static readonly DoubleRange FindWavelengthWithinLimits = new DoubleRange(-5000, 5000);
		private readonly FieldDistortionFunction FieldDistortion;
		private readonly IWavelengthDependentErrorLookup FocalLengthLookup;
		private readonly IWavelengthDependentErrorLookup PixelShiftLookup;

		public UHTS_OffAxis_Correction(
			FieldDistortionError fieldDistortion,
			IEnumerable<WavelengthDependentValue> focalLengthLUT,
			IEnumerable<WavelengthDependentValue> pixelshiftLUT)
		{
			FieldDistortion = new FieldDistortionFunction(fieldDistortion);

			if (focalLengthLUT == null || focalLengthLUT.Count() <= 0)
			{
				throw new ArgumentException("must be filled", "focalLengthLUT");
			}
			// Focal lengths are divisors inside the atan terms, so zero or negative values are
			// rejected.
			if (focalLengthLUT.Any(wlDepVal => wlDepVal.Value <= 0))
			{
				throw new ArgumentException("Focal Lenghts must all be > 0");
			}
			FocalLengthLookup = WavelengthDependendLUTFactory.CreateLUT(focalLengthLUT);

			if (pixelshiftLUT == null || pixelshiftLUT.Count() <= 0)
			{
				throw new ArgumentException("must be filled", "pixelshiftLUT");
			}
			PixelShiftLookup = WavelengthDependendLUTFactory.CreateLUT(pixelshiftLUT);
		}

		/// <summary>
		/// In this fixed-focal-length variant both lookups become constants, with a pixel shift of
		/// 0.
		/// </summary>
		public UHTS_OffAxis_Correction(FieldDistortionError fieldDistortion, double focalLength)
		{
			FieldDistortion = new FieldDistortionFunction(fieldDistortion);
			if (focalLength <= 0)
			{
				throw new ArgumentException("focalLength must be > 0");
			}
			FocalLengthLookup = new SingleValueErrorLookup(focalLength);
			PixelShiftLookup = new SingleValueErrorLookup(0);
		}

		Wavelength IUHTSOffAxisCorrectionCalculator.GetWavelengthAtDetectorPositionForGratingAngle(double aDetectorPos_mm, Angle aGratingAngle, GratingGroovesPerMM grating, Angle Gamma, int DiffractionOrder)
		{
			// The measured position is first mapped back through the inverse field distortion.
			double undistoredDetectorPosition = FieldDistortion.CalculateInverseFunctionValue(aDetectorPos_mm);

			// Solves g(λ) = d/m · (sin(ψ − γ/2) + sin(ψ + γ/2 + σ(λ))) − λ = 0, re-evaluating
			// sigma at each trial λ because both lookups depend on it; MathNet FindRoot throws
			// when no root is found.
			return new Wavelength(Bisection.FindRoot(
				aLambda =>
				{
					double sigma = Math.Atan((undistoredDetectorPosition + PixelShiftLookup.LookupValueAt(new Wavelength(aLambda))) / FocalLengthLookup.LookupValueAt(new Wavelength(aLambda)));
					return (grating.LineDistance_nm / DiffractionOrder) * (Math.Sin(aGratingAngle - Gamma / 2) + Math.Sin(aGratingAngle + Gamma / 2 + sigma)) - aLambda;
				},
				FindWavelengthWithinLimits.Min,
				FindWavelengthWithinLimits.Max,
				accuracy: 1e-12,
				maxIterations: 100));
		}

		Angle IUHTSOffAxisCorrectionCalculator.GetGratingAngleForWavelengthAtDetectorPosition(Wavelength aWavelength, double aDetectorPos_mm, GratingGroovesPerMM grating, Angle Gamma, int DiffractionOrder)
		{
			double distortedDetectorPosition = FieldDistortion.CalculateInverseFunctionValue(aDetectorPos_mm);
			double undistortedDetectorPosition_with_PixelShiftCorrection = distortedDetectorPosition + PixelShiftLookup.LookupValueAt(aWavelength);
			// With the wavelength known, sigma is fixed before the search, so only the grating
			// angle varies.
			double sigma = Math.Atan(undistortedDetectorPosition_with_PixelShiftCorrection / FocalLengthLookup.LookupValueAt(aWavelength));

			return Angle.FromRad(Bisection.FindRoot(
				aPsi=> (grating.LineDistance_nm / DiffractionOrder) * (Math.Sin(aPsi - Gamma / 2) + Math.Sin(aPsi + Gamma / 2 + sigma)) - aWavelength,
				CzernyTurnerCalculationHelper.MinimumAllowedGratingRotationAngle(Gamma),
				CzernyTurnerCalculationHelper.MaximumAllowedGratingRotationAngle(Gamma),
				accuracy: 1e-12,
				maxIterations: 100));
		}

		double IUHTSOffAxisCorrectionCalculator.GetDetectorPosition_mm_ForWavelengthAndGratingAngle(Wavelength aWavelength, Angle aGratingAngle, GratingGroovesPerMM grating, Angle Gamma, int DiffractionOrder)
		{
			// The grating equation is solved for sin(ψ + γ/2 + σ); e.g. order 1, line distance
			// 1000, λ = 500 and ψ − γ/2 = 0 give 0.5.
			double value = DiffractionOrder / grating.LineDistance_nm * aWavelength - Math.Sin(aGratingAngle - Gamma / 2);
			// A value above 1 has no arcsine, so the combination has no detector position.
			if (value > 1)
			{
				throw new InvalidSpectrographPositionException(string.Format("{0} with Grating {1} at {2} does not make sense", aWavelength, grating, aGratingAngle));
			}
			double alpha = Math.Asin(value) - aGratingAngle - Gamma / 2;
			// The detector position is f · tan(σ) minus the pixel shift, which undoes the addition
			// made in the two solvers.
			double undistoredDetectorPosition_with_PixelShiftCorrection = FocalLengthLookup.LookupValueAt(aWavelength) * Math.Tan(alpha) - PixelShiftLookup.LookupValueAt(aWavelength);
			return FieldDistortion.CalculateFunctionValue(undistoredDetectorPosition_with_PixelShiftCorrection);
		}
	}
}
