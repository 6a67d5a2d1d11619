using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrographMath
{
	public class WavelengthDependentValue
	{
		public readonly Wavelength Wavelength;

		/// <summary>
		/// The Usefull value for this Wavelength. Could by anything
		/// </summary>
		public readonly double Value;

		public WavelengthDependentValue(Wavelength aWavelength, double aValue)
		{
			Wavelength = aWavelength;
			Value = aValue;
		}

		public override string ToString()
		{
			return string.Format("{0}\t{1}", Wavelength.Value, Value);
		}
	}
}
