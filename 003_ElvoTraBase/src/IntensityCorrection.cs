/*
 * Scales one spectrum onto another. In one approach, polynomial coefficients in position are
 * fitted by least squares so that the spectrum times the polynomial matches a reference, solving
 * the normal equations through an LU decomposition. In the other, a solver fits an array with one
 * basis vector, and the fit is kept only when its pointwise ratio to the basis stays within a
 * factor of 10.
 */
using System;
using System.Linq;

namespace ElvoTra.Base
{
	public class IntensityCorrection
	{
		/// <summary>
		/// Calculates the spectrum intensity correction 
		/// by adjusting the polynom array to the actual 
		/// spectrum and returns the polynom array.
		/// </summary>
		/// <param name="aPositionArray">The curve's position array</param>
		public static bool CalculateIntensityCorrectionPolynom(
			double[] aPositionArray,
			float[] aSpectrumArray,
			float[] aRefSpectrumArray,
			int aArraySize,
			int aPolynomOrder,
			out double[] aPolynomArray
			)
		{
			bool Result = false;

			// Order 4 gives 5 coefficients, so a 5×5 system.
			int NumberOfPolynomParams = aPolynomOrder + 1;


			double[] LeftSquareMatrix = new double[NumberOfPolynomParams * NumberOfPolynomParams];
			double[] RightSide = new double[NumberOfPolynomParams];
			int[] Index=new int[NumberOfPolynomParams];
			aPolynomArray = new double[NumberOfPolynomParams];
			double Dummy=1;


			// Matrix links aufbereiten
			for (int j = 0; j < NumberOfPolynomParams; j++)
			{
				for (int i = 0; i < NumberOfPolynomParams; i++)
				{
					double MatrixInit = 0;
					int Exponent = j + i;
					for (int x = 0; x < aArraySize; x++)
					{
						// Normal-equation entry Σ x^(i+j)·s² from minimising Σ (r - s·Σ c_k x^k)²;
						// it is stored row-major.
						MatrixInit += Math.Pow(aPositionArray[x], Exponent) * aSpectrumArray[x] * aSpectrumArray[x];
					}
					LeftSquareMatrix[i + j * NumberOfPolynomParams]=MatrixInit;
				}
			}

			// If either check fails, the right side is never built and the method returns false
			// with aPolynomArray all zeros.
			if (NumericalRecipes.Ludcmp(LeftSquareMatrix, NumberOfPolynomParams, Index, out Dummy) &&
				NumericalRecipes.CheckLinearDependency(LeftSquareMatrix, NumberOfPolynomParams))
			{

				for (int j = 0; j < NumberOfPolynomParams; j++)
				{
					double MatrixInit = 0;
					int Exponent = j;
					for (int x = 0; x < aArraySize; x++)
					{
						// Right side Σ x^j·r·s, the reference projected onto the spectrum times
						// x^j.
						MatrixInit += Math.Pow(aPositionArray[x], Exponent) * aRefSpectrumArray[x] * aSpectrumArray[x];
					}
					RightSide[j]=MatrixInit;
				}
				// A single coefficient needs no back substitution: the 1×1 system is solved by one
				// division.
				if (NumberOfPolynomParams > 1)
					NumericalRecipes.Lubksb(LeftSquareMatrix, NumberOfPolynomParams, Index, RightSide);
				else
					RightSide[0] /= LeftSquareMatrix[0];

				for (int i = 0; i < NumberOfPolynomParams; i++)
					aPolynomArray[i] = RightSide[i];
				Result = true;
			}
			return Result;
		}

		public class Result
		{
			public readonly float[] FittedArray;
			
			public Result(float[] fittedArray)
			{
				FittedArray = fittedArray;
			}
		}

		public static Result CalculateAndGetResultIfValid(float[] aArrayToFit, float[] aBasisArray,  double aStartX, double aStepX)
		{
			LinearEquationSolverWithPolynomCorrection linearEquationSolver = new LinearEquationSolverWithPolynomCorrection();

			int vectorLength = aArrayToFit.Length;

			linearEquationSolver.NumberOfBasisVectors = 1;
			linearEquationSolver.VectorLength = vectorLength;
			linearEquationSolver.SetPolynomOrder(0, 4);

			for (int i = 0; i < vectorLength; i++)
			{
				// Positions run from aStartX in steps of aStepX and are stored as float.
				float posX = (float)(aStartX + i * aStepX);
				linearEquationSolver.SetXPosition(i, posX);
			}

			for (int i = 0; i < vectorLength; i++)
			{
				linearEquationSolver.SetBasisVector(0, i, aBasisArray[i]);
			}
			linearEquationSolver.NormalizeBasisSpectra();
			linearEquationSolver.InitMatrix();

			if (!linearEquationSolver.MatrixOK)
			{
				throw new Exception("Linear Equation Solver Init error");
			}

			float[] baseLineCurve = null;
			float[] result = new float[linearEquationSolver.VectorLength];
			float resultError = 0;

			linearEquationSolver.GetResultAndError(aArrayToFit, ref baseLineCurve, result, ref resultError);			
			Result fittedResult = new Result(result);

			MathStatistics.MinMax<float> minMaxOrg = MathStatistics.GetMinMax(aBasisArray);

			// The fit is valid when at least one point qualifies and the largest |fit/basis| is
			// under 10 times the smallest: ratios 0.5 and 4 pass (8), but 0.5 and 6 fail (12) and
			// null is returned.
			float absMaxRatio = 1.0f;
			float absMinRatio = 1.0f;
			bool first = true;

			for (int i = 0; i < vectorLength; i++)
			{
				// A point counts only if the basis is non-zero and both the basis and the fit
				// reach 5% of the basis maximum in magnitude, so values near zero cannot inflate
				// the ratio.
				if (!(Math.Abs(aBasisArray[i]) < 1.0E-30f) && !(Math.Abs(aBasisArray[i] / minMaxOrg.Max) < 0.05) && !(Math.Abs(result[i] / minMaxOrg.Max) < 0.05))
				{
					float ratioOrg = Math.Abs(result[i] / aBasisArray[i]);

					if (first)
					{
						absMaxRatio = ratioOrg;
						absMinRatio = ratioOrg;
						first = false;
					}
					else
					{
						absMaxRatio = Math.Max(ratioOrg, absMaxRatio);
						absMinRatio = Math.Min(ratioOrg, absMinRatio);
					}
				}
			}
			
			// Is valid
			if(!first && Math.Abs(absMinRatio) > 1.0E-30f && Math.Abs(absMaxRatio / absMinRatio) < 10)
				return fittedResult;

            return null;
		}
	}
}
