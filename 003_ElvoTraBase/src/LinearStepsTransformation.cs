/*
 * Holds the start and step of an evenly spaced axis and records whether the step is an integer
 * power of two and the start an integer multiple of the step, each within 1e-10.
 */
using System;

namespace ElvoTra.Base
{
	public class LinearStepsTransformation
	{
		public LinearStepsTransformation(double aStartX, double aStepX)
		{
			StartX = aStartX;
			StepX = aStepX;
			IsAlignedForFastSearch = checkIsAlignedForFastSearch();
		}

		public double StartX { get; }

		public double StepX { get; }

		public bool IsAlignedForFastSearch { get; }

		private bool checkIsAlignedForFastSearch()
		{
			// Example: StepX 0.5 gives log2 of -1, an integer, so the first test passes; StepX 3
			// fails it.
			var tmpY = Math.Log(StepX, 2);
			double exponent = (int)tmpY;
			if (Math.Abs(tmpY - exponent) > 1e-10)
			{
				return false;
			}

			var tmpX = StartX / StepX;
			double offset = (int)tmpX;
			if (Math.Abs(tmpX - offset) > 1e-10)
			{
				return false;
			}

			return true;
		}
	}
}
