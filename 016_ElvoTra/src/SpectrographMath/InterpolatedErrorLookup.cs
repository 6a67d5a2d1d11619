/*
 * Answers wavelength lookups by interpolating a table of wavelength and value pairs, with either a
 * linear spline or a natural cubic spline chosen at construction. The constructor sorts the pairs
 * by wavelength, keeps the first and last wavelength as the defined range, and passes both arrays
 * to the MathNet sorted-input factory. Lookups outside that range are clamped to the nearest end
 * instead of extrapolated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Interpolation;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrographMath
{
	public class InterpolatedErrorLookup : IWavelengthDependentErrorLookup
	{
		private readonly IInterpolation Lookup;

		private readonly Wavelength smallesDefinedWavelength;
		private readonly Wavelength largestDefinedWavelength;

		public InterpolatedErrorLookup(IEnumerable<WavelengthDependentValue> aLookupTable, InterpolationMethod interpolationMethod)
		{
			// Sorting is needed because the MathNet InterpolateSorted methods expect ascending x
			// values; an empty table makes First() throw here.
			var sorted = aLookupTable.OrderBy(wlDepVal => wlDepVal.Wavelength.Value).ToList();
			smallesDefinedWavelength = sorted.First().Wavelength;
			largestDefinedWavelength = sorted.Last().Wavelength;

			switch (interpolationMethod)
			{
				case InterpolationMethod.LinearSpline:
					this.Lookup = MathNet.Numerics.Interpolation.LinearSpline.InterpolateSorted(sorted.Select(wldepVal => wldepVal.Wavelength.Value).ToArray(), sorted.Select(wldepVal => wldepVal.Value).ToArray());
					break;
				case InterpolationMethod.CubicSpline:
					this.Lookup = MathNet.Numerics.Interpolation.CubicSpline.InterpolateNaturalSorted(sorted.Select(wldepVal => wldepVal.Wavelength.Value).ToArray(), sorted.Select(wldepVal => wldepVal.Value).ToArray());
					break;
				default:
					throw new ArgumentException("interpolationMethod");
			}
		}

		double IWavelengthDependentErrorLookup.LookupValueAt(Wavelength aWavelength)
		{
			// Example: with a table spanning 400 to 800, a query at 300 returns the spline value
			// at 400.
			if (aWavelength < smallesDefinedWavelength)
			{
				return Lookup.Interpolate(smallesDefinedWavelength.Value);
			}
			if (aWavelength > largestDefinedWavelength)
			{
				return Lookup.Interpolate(largestDefinedWavelength.Value);
			}
			return Lookup.Interpolate(aWavelength.Value);
		}

		public enum InterpolationMethod
		{
			LinearSpline,
			CubicSpline
		}
	}
}
