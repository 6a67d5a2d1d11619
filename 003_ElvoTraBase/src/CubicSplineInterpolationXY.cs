using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace ElvoTra.Base
{
	/// <summary>
	/// varies by: first and second	derivative, use of 1 or 2 derivative, boundary conditions, and so on.
	///    It is based on the C++ code presented in Numerical Recipes or based on Condens4 in pascal. 
	/// Original was slightly modified to allow a 2. derivative at a lower spline boundary.
	/// </summary>
	public class CubicSplineInterpolationXY : InterpolationXY
	{

		/// <summary>
		/// Holds the second derivative of the spline at each X, filled once in the constructor;
		/// Interpolate reads it for both ends of the bracketing interval.
		/// </summary>
		private readonly double[] YSplineArray;
		private readonly double? UpperFirstDerivative;
		private readonly double? LowerFirstDerivative;

		public CubicSplineInterpolationXY(double[] aXArray, double[] aYArray, double? aUpperFirstDerivative = null, double? aLowerFirstDerivative = null) : base(aXArray, aYArray)
		{
			UpperFirstDerivative = aUpperFirstDerivative;
			LowerFirstDerivative = aLowerFirstDerivative;

			//Equals size of input arrays. One derivative for any position
             YSplineArray = new double[YArray.Length];

			// With fewer than two points no spline is computed and YSplineArray stays all zero.
			if (NumberOfPoints < 2)
			{
				return;
			}
				   
			// Must run before calculateSpline, which divides by every X difference; equal or
			// descending X values would give division by zero or a wrong bracket in the binary
			// search.
			checkDataSpacingForSpline();
			calculateSpline();
        
		}

		/// <summary>
		/// Checks that the X values are strictly increasing with a spacing larger than 1e-30.
		/// Throws a CubicSplineDataSpacingException otherwise.
		/// </summary>
		private void checkDataSpacingForSpline()
		{
			for (var Index = 1; Index < NumberOfPoints; Index++)
			{
				if((XArray[Index] - XArray[Index - 1]) <= 1e-30)
				{
                    throw new CubicSplineDataSpacingException("Data Spacing of XArray is too small\nor same X-Values due to undersized precision:\n" +
                                                                "Value[" + (Index - 1) + "]: " + XArray[Index - 1].ToString(CultureInfo.InvariantCulture) + "\n" +
                                                                "Value[" + Index + "]: " + (XArray[Index]).ToString(CultureInfo.InvariantCulture));
                }
			}
		}

		/// <summary>
        /// calculations before the user uses Interpolate
		/// The second  derivative of the interpolating cubic spline   function is calculated here.
		/// The results are stored in the YSplineArray         variable. 
		/// First derivatives at the boundaries are given by LowerFirstDerivative
		/// and UpperFirstDerivative (Natural Boundary if not set)  
		/// Conversion from Pascal to C#, diverse parts from 
		/// Numerical Recipes In C                               	 
		/// X and Y arrays store the known function values. Access is zero based (UnLike the operation in Numerical recipes)
		/// </summary>
		private void calculateSpline()
		{
			var u           = new double[NumberOfPoints - 1];
 
			//set values at beginning (input or x and f'(x) zero)
			if(!LowerFirstDerivative.HasValue)
			{
				// 2.Derivative of lower boundary = 0 
				YSplineArray[0] = 0;
				u[0]    = 0;
			}
			else
			{
				// A given lower slope turns the first row into the clamped boundary equation;
				// without a value the second derivative at the lower end is forced to zero
				// (natural spline).
				YSplineArray[0] = -0.5;
				u[0]    =  3 /  (XArray[1] - XArray[0]) *
				    (    (YArray[1]    - YArray[0]    ) / (XArray[1] - XArray[0]) - LowerFirstDerivative.GetValueOrDefault());
			}
 
 
			//Decomposition loop of tridiagonal algorithm. 
			//YSplineArray and u are used for temporary storage of the decomposed factors.
			for (var Current = 1; Current <= NumberOfPoints - 2; Current++)
			{
				// Sig is the relative position of the middle point, e.g. X = 0, 1, 3 gives Sig =
				// 1/3.
				var Sig     =  (XArray[Current]     - XArray[Current - 1]) / (XArray[Current + 1] - XArray[Current - 1]);
				var P    =  Sig * YSplineArray[Current - 1]              + 2.0;
				YSplineArray[Current]    =  (Sig         - 1.0)         / P;
				u[Current]    =  (YArray[Current + 1] - YArray[Current]) / (XArray[Current + 1] - XArray[Current])              
				   -  (YArray[Current]    - YArray[Current - 1]) / (XArray[Current]     - XArray[Current - 1]);
				u[Current]    =  (6.0 * u[Current] / (XArray[Current + 1] - XArray[Current - 1]) - Sig * u[Current - 1]) / P;
			} 
 
 
			//set values at end (input of x and f'(x), or zero)
			double dAN;
			double Q;
			if(!UpperFirstDerivative.HasValue)
			{
				// 2.Derivative of upper boundary = 0 
				dAN        = 0;
				Q        = 0;
			}
			else
			{ 
				// Mirrors the lower boundary: with a given upper slope the last row becomes the
				// clamped equation, otherwise the second derivative there is zero.
				dAN    = 0.5;
				Q      = (3 / (XArray[NumberOfPoints - 1] - XArray[NumberOfPoints - 2]))
								*   (UpperFirstDerivative.GetValueOrDefault() - (YArray[NumberOfPoints - 1] - YArray[NumberOfPoints - 2]) / (XArray[NumberOfPoints - 1] - XArray[NumberOfPoints - 2]));
			}
			// Solves the last row first, so the back substitution below can run from
			// NumberOfPoints - 2 down to 0.
			YSplineArray[NumberOfPoints - 1] = (Q - dAN * u[NumberOfPoints - 2]) / (dAN * YSplineArray[NumberOfPoints - 2] + 1);

	  
			//Backsubstitution loop of tridiagonal algorithm 
			for (var Current = NumberOfPoints - 2; Current >= 0; Current--)
			{
				YSplineArray[Current] = YSplineArray[Current] * YSplineArray[Current + 1] + u[Current];
			}
		}


		/// <summary>
		/// Values outside the X range are extrapolated with the cubic of the first or last
		/// interval, because the search always ends in a valid bracket.
		/// </summary>
		public override double Interpolate(double x)
		{
			var lowerIndex = 0;
			var upperIndex = NumberOfPoints - 1;

			// Binary search for lower and upper values
			while (upperIndex - lowerIndex > 1)
			{
				// Keeps XArray[lowerIndex] <= x < XArray[upperIndex] for inner x; this needs the
				// strictly increasing X checked in the constructor.
				var index = (upperIndex + lowerIndex) >> 1;
				if (XArray[index] > x)
				{
					upperIndex = index;
				}
				else
				{
					lowerIndex = index;
				}
			}

			var deltay = XArray[upperIndex] - XArray[lowerIndex];
			var a    = (XArray[upperIndex] - x) / deltay;
			var b    = (x    - XArray[lowerIndex]) / deltay;

			// a and b are the linear weights, a + b = 1; the cubic term is zero at both nodes, so
			// the spline passes exactly through the given Y values.
			return a * YArray[lowerIndex] + b * YArray[upperIndex] +
				 ((a * a * a - a) * YSplineArray[lowerIndex] + (b * b * b - b) * YSplineArray[upperIndex]) * (deltay * deltay) / 6;
        }

        /// <summary>
        /// Exception for X values whose spacing is too small for the spline calculation.
        /// </summary>
        [Serializable]
        public class CubicSplineDataSpacingException : Exception
        {
            public CubicSplineDataSpacingException(string message) : base(message)
            {
            }

            protected CubicSplineDataSpacingException(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
        }
    }
}
