/*
 * Returns the same stored value for any wavelength; the factory uses it for one-entry tables, and
 * the off-axis correction uses it for a fixed focal length and a zero pixel shift.
 */
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrographMath
{
	public class SingleValueErrorLookup : IWavelengthDependentErrorLookup
	{
		private readonly double SingleValue;

		public SingleValueErrorLookup(double theValue)
		{
			SingleValue = theValue;
		}

		double IWavelengthDependentErrorLookup.LookupValueAt(Wavelength aWavelength)
		{
			return SingleValue;
		}

		public override string ToString()
		{
			return $"any Wavelength : {SingleValue}";
		}
	}
}
