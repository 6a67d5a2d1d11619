/*
 * Converts a rotation sensor reading to a turret angle tau and back, and registers the two as the
 * forward and inverse functions of the base function object.
 */
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrographMath
{
	/// <summary>
	/// Implentation of the Correction
	/// </summary>
	public class SensorReadingToTurretRotationFunction : FunctionObject<RotationSensorParameters>
	{
		public SensorReadingToTurretRotationFunction(RotationSensorParameters parameters) : base(parameters)
		{
			function = GetTau_FromReading;
			inverted_function = GetReading_FromTau;
		}

		private double GetTau_FromReading(double aSensorReading)
		{
			// Offset-corrected counts times resolution give an arc length in micrometres, and
			// dividing by the radius gives radians, e.g. (3000 - 1000) * 0.05 / 50000 = 0.002.
			return (aSensorReading - Parameters.RotationSensorOffset) * Parameters.RotationSensorResolution_um / Parameters.RotationSensorRadius_um;
		}

		private double GetReading_FromTau(double aTau)
		{
			return Parameters.RotationSensorOffset + aTau * Parameters.RotationSensorRadius_um / Parameters.RotationSensorResolution_um;
		}
	}
}
