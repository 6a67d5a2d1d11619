/*
 * Chooses a lookup for a wavelength table: exactly one entry gives a constant lookup, and any
 * other count gives a natural cubic spline.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.SpectrographMath
{
	public static class WavelengthDependendLUTFactory
	{
		public static IWavelengthDependentErrorLookup CreateLUT(IEnumerable<WavelengthDependentValue> wavelengthDependendValues)
		{
			if (wavelengthDependendValues.Count() == 1)
			{
				return new SingleValueErrorLookup(wavelengthDependendValues.First().Value);
			}
			return new InterpolatedErrorLookup(wavelengthDependendValues, InterpolatedErrorLookup.InterpolationMethod.CubicSpline);
		}
	}
}
