/*
 * Fits an array as a weighted sum of basis arrays with a LinearEquationSolver and rebuilds arrays
 * from stored weights. One Calculate overload builds and initialises a solver from a basis list
 * and hands it to the other, which gets weights from the solver and sums weight times basis value
 * at each point. Result keeps the fit, weights, percentages, the solver's norm factors and the
 * solver itself. CalculateArrayFromBasisResult applies a Result's weights to raw basis arrays
 * after dividing each by its norm factor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ElvoTra.Base
{
    public class BasisAnalysis
    {
        public class Result
        {
            public readonly float[] FittedArray;
            public readonly float[] Weights;
            public readonly double[] Percentages;
            public readonly float[] NormArray;
            public readonly LinearEquationSolver Solver;

            public Result(float[] fittedArray, float[] weights, double[] percentages, float[] normArray, LinearEquationSolver solver)
            {
                FittedArray = fittedArray;
                Weights = weights;
                Percentages = percentages;
                NormArray = normArray;
                Solver = solver;
            }
        }

        /// <summary>
        /// Takes an already initialised solver, so several arrays can be fitted against one basis
        /// without rebuilding it; each fitted point is the sum over j of weights[j] * Basis[j][i],
        /// accumulated in double, so every basis array must be at least as long as aArrayToFit.
        /// </summary>
        public static Result Calculate(float[] aArrayToFit, LinearEquationSolver aPreparedSolver)
        {
            int numBasisArrays = aPreparedSolver.NumberOfBasisArrays;
            int numDataPoints = aArrayToFit.Length;
            float[] resultArray = new float[numDataPoints];
            float[] weights = aPreparedSolver.GetResult(aArrayToFit);

            if (weights == null)
                throw new Exception("aWeights=null");

            for (int i = 0; i < numDataPoints; i++)
            {
                double newPoint = 0;
                for (int j = 0; j < numBasisArrays; j++)
                {
                    newPoint += weights[j] * aPreparedSolver.Basis[j][i];
                }
                resultArray[i] = MathBasics.SafeDoubleToFloat(newPoint);
            }

            var percentages = MathStatistics.GetPercentages(weights);

            float[] aNormArray = aPreparedSolver.NormArray;

            return new Result(resultArray, weights, percentages, aNormArray, aPreparedSolver);
        }


        public static Result Calculate(float[] aArrayToFit, List<float[]> aBasisArrays, CancellationToken? ct = null)
        {
            LinearEquationSolver solver = LinearEquationSolver.CreateSolverAndInit(aBasisArrays, ct);
            return Calculate(aArrayToFit, solver);
        }


        // Calculate Data array based on actual setting of the basis anaylsis
        public static float[] CalculateArrayFromBasisResult(Result aBasisResult, List<float[]> aBasisSpectra)
        {
            if (aBasisResult.NormArray.Length != aBasisSpectra.Count)
                throw new ArgumentException("NormArray.Length != aBasisSpectra.Count !");
            if (aBasisResult.Weights.Length != aBasisSpectra.Count)
                throw new ArgumentException("Weights.Length != aBasisSpectra.Count !");

            // Clone the basis arrays
            var workingBasisSpectra = aBasisSpectra.Select(x =>
            {
                float[] arrClone = new float[x.Length];
                x.CopyTo(arrClone, 0);
                return arrClone;
            }).ToList();

            int numDataPoints = workingBasisSpectra[0].Length;

            // Remove norm factors
            for (int i = 0; i < workingBasisSpectra.Count; i++)
            {
                var array = workingBasisSpectra[i];
                var norm = aBasisResult.NormArray[i];
                // A norm factor near zero would blow the values up, so it is replaced by 1 and
                // that basis array is used unscaled.
                if (Math.Abs(norm) < 1E-30)
                    norm = 1;
                for (int j = 0; j < numDataPoints; j++)
                    array[j] /= norm;
            }

            // Sum basis arrays with weights from basis analysis result
            float[] resultArray = new float[numDataPoints];
            // Example: weights 2 and 0.5, norms 4 and 1, and basis values 8 and 3 at a point give
            // 2*8/4 + 0.5*3/1 = 5.5.
            for (int i = 0; i < numDataPoints; i++)
            {
                double newPoint = 0;
                for (int j = 0; j < workingBasisSpectra.Count; j++)
                    newPoint += aBasisResult.Weights[j] * workingBasisSpectra[j][i];
                resultArray[i] = MathBasics.SafeDoubleToFloat(newPoint);
            }

            return resultArray;
        }
    }
}
