/*
 * Collects the four constants the sensor-to-turret conversion needs, taken from the harmonic drive
 * encoder info and the disc properties.
 */
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrographMath 
{
	public class RotationSensorParameters : FunctionParameters
	{
		public readonly double StepsForFullTurn;
		public readonly double RotationSensorOffset;
		public readonly double RotationSensorResolution_um;
		public readonly double RotationSensorRadius_um;

		/// <summary>
		/// The encoder resolution is divided by 1000 to turn nanometres into micrometres, matching
		/// the radius unit; for example 50 nm becomes 0.05 µm.
		/// </summary>
		public RotationSensorParameters(HarmonicDriveEncoderInfo encoderInfo, HarmonicDriveEncoderDiscProperties discProperties) 
			:this(discProperties.StepsForFullRotation, discProperties.EncoderValue_GratingZero, encoderInfo.EncoderResolution_nm / 1000.0, discProperties.Radius_um)
		{
		}

		private RotationSensorParameters(double stepsForFullTurretTurn, double rotationSensorOffset, double rotationSensorResolution_um, double rotationSensorRadius_um)
		{
			StepsForFullTurn = stepsForFullTurretTurn;
			RotationSensorOffset = rotationSensorOffset;
			RotationSensorResolution_um = rotationSensorResolution_um;
			RotationSensorRadius_um = rotationSensorRadius_um;
		}
	}
}
