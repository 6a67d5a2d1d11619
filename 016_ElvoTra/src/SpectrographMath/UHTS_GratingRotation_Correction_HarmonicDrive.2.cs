/*
 * Converts between stepper motor steps, grating rotation angle and harmonic drive sensor readings,
 * where one full turret turn is stepsFullTurretTurn steps or 2π radians. Grating angles are
 * shifted by a step offset and scaled by a correction factor. Sensor readings go through a
 * SensorReadingToTurretRotationFunction built from the same parameters.
 */
using System;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrographMath
{
	public class UHTS_GratingRotation_Correction_HarmonicDrive : IUHTSRotationCorrectionCalculator
	{
		private readonly double stepsFullTurretTurn;
		private readonly double gratingStepOffset;
		private readonly double gratingCorrectionFactor;
		private readonly SensorReadingToTurretRotationFunction sensorToTurretCalculator;

		public UHTS_GratingRotation_Correction_HarmonicDrive(HarmonicDriveCorrectionParameter hdCorrectionParameter)
		{
			this.gratingStepOffset = hdCorrectionParameter.GratingStepOffset;
			// Stored as 1 plus the correction, so a correction of 0 leaves angles unscaled.
			this.gratingCorrectionFactor = 1 + hdCorrectionParameter.GratingAngleCorrectionFactor;
			this.stepsFullTurretTurn = hdCorrectionParameter.RotationSensorParameter.StepsForFullTurn;
			this.sensorToTurretCalculator = new SensorReadingToTurretRotationFunction(hdCorrectionParameter.RotationSensorParameter);
		}

		public Angle GetGratingRotation_FromStepperMotorPosition(int aStepPosition)
		{
			// Example: an offset of 100, 36000 steps per turn and position 9100 give 9000 / 36000
			// * 2π = π/2 before the factor is applied.
			return Angle.FromRad((aStepPosition - gratingStepOffset) / stepsFullTurretTurn * 2 * Math.PI * gratingCorrectionFactor);
		}

		public double GetStepperMotorPosition_FromActualGratingRotation(Angle aGratingRotation)
		{
			return ((aGratingRotation / gratingCorrectionFactor) / 2 / Math.PI * stepsFullTurretTurn) + gratingStepOffset;
		}

		public double CalculateHarmonicDrivePosition(double aStepperPosition)
		{
			// Unlike the grating conversion, no step offset is subtracted; the steps become
			// radians, which the inverse sensor function turns into a reading.
			double sensorReadingPosition = aStepperPosition / stepsFullTurretTurn * 2 * Math.PI;
			return sensorToTurretCalculator.CalculateInverseFunctionValue(sensorReadingPosition);
		}

		public double CalculateStepPositionFromHDPosition(int aHDSensorReading)
		{
			return sensorToTurretCalculator.CalculateFunctionValue(aHDSensorReading) / 2 / Math.PI * stepsFullTurretTurn;
		}
	}
}
