using System;
using System.Collections.Generic;
using System.Threading;

namespace ElvoTra.Base
{
    /// <summary>
    /// linear equation solving and error calculation               
    /// accesses all vectors directly (no optimisation by reading             
    /// blocks of data); will be slow with file access, fast in memory.       
    /// implements Warrens algorithm for finding regression coefs             
    /// and also results obtained by applying regression coefs to a new vector
    /// </summary>
    public class LinearEquationSolver
    {
        private bool MatrixOk;

        /// <summary>
        /// Matrix is the row-major normal matrix Basis times Basis transposed, N x N; after Init it
        /// holds the LU factors, not the plain products.
        /// </summary>
        private float[] Matrix = new float[0];
        private int[] indx = new int[0];

        private float[] CVector = new float[0];
        private float[] Result = new float[0];

        public float[] NormArray { get; private set; } = new float[0];
        
        public float[][] Basis = new float[0][];

        /// <summary>
        /// Normalizes before Init, so the coefficients returned later refer to the basis arrays
        /// scaled to area 1; NormArray keeps the factors needed to scale them back.
        /// </summary>
        public static LinearEquationSolver CreateSolverAndInit(List<float[]> aBasisArrays, CancellationToken? ct = null)
        {
            var retVal = new LinearEquationSolver(aBasisArrays);
            retVal.NormalizeBasis();

            if (!retVal.Init(ct))
            {
                throw new Exception("Linear Equation Solver Init error");
            }

            return retVal;
        }

        public LinearEquationSolver(List<float[]> aBasisArrays)
        {
            if (aBasisArrays == null || aBasisArrays.Count == 0)
            {
                throw new ArgumentException("aBasisArrays is null or has no arrays");
            }

            NumberOfBasisArrays = aBasisArrays.Count;
            // Every basis array is assumed to have the length of the first one; a shorter array
            // throws IndexOutOfRange in the copy loop below.
            ArraySize = aBasisArrays[0].Length;

            //create arrays
            createArrays();

            //Initialise Basis Vectors
            for (var Current = 0; Current < NumberOfBasisArrays; Current++)
            {
                for (var Index = 0; Index < ArraySize; Index++)
                {
                    Basis[Current][Index] = aBasisArrays[Current][Index];
                }
            }
        }

        public LinearEquationSolver(int aNumberOfBasisVectors, int aVectorLength)
        {
            NumberOfBasisArrays = aNumberOfBasisVectors;
            ArraySize = aVectorLength;

            createArrays();
        }


        private void createArrays()
        {
            if (ArraySize == 0)
            {
                throw new Exception("ArraySize is 0");
            }

            if (NumberOfBasisArrays == 0)
            {
                throw new ArgumentException("NumberOfBasisArrays is 0");
            }

            //create dynamic fields
            Matrix = new float[NumberOfBasisArrays * NumberOfBasisArrays];
            indx = new int[NumberOfBasisArrays];
            Basis = new float[NumberOfBasisArrays][];

            CVector = new float[NumberOfBasisArrays];
            Result = new float[NumberOfBasisArrays];
            NormArray  = new float[NumberOfBasisArrays];

            for (var i = 0; i < NumberOfBasisArrays; i++)
            {
                Basis[i] = new float[ArraySize];
            }
        }

        public int NumberOfBasisArrays { get; private set; }
        public int ArraySize { get; private set; }

        #region Public Routines

        /// <summary>
        /// This Linear Solver initialises the matrixes and the vectors
        /// of a Fixed Basis Vector Set and VectorLength.
        /// </summary>
        public bool Init(CancellationToken? ct = null)
        {
            for (var i = 0; i < NumberOfBasisArrays; i++)
            {
                if (ct != null)
                {
                    ct.Value.ThrowIfCancellationRequested();
                }

                for (var j = 0; j < NumberOfBasisArrays; j++)
                {
                    var lIndex = i * NumberOfBasisArrays + j;
                    Matrix[lIndex] = 0;
                    for (var k = 0; k < ArraySize; k++)
                    {
                        // Dot product of basis i and basis j. The matrix is symmetric, but both
                        // halves are computed.
                        Matrix[lIndex] = Matrix[lIndex] + Basis[i][k] * Basis[j][k];
                    }
                }
            }

            const double eps = 1e-30;
            // A single basis needs no LU decomposition; it is usable if its squared norm is above
            // eps, because getResult divides by it.
            if (NumberOfBasisArrays == 1)
            	MatrixOk = Math.Abs(Matrix[0]) > eps;
            else
            	MatrixOk = NumericalRecipes.Ludcmp(Matrix, NumberOfBasisArrays, indx, out var lD);

            return MatrixOk;
        }

        /// <summary>
        /// Normalize all Basis Arrays the LinearEquationSolver has.
        /// </summary>
        public void NormalizeBasis()
        {
            for (var i = 0; i < NumberOfBasisArrays; i++)
            {
                NormArray[i] = (float)Normalization.NormalizeArea1Inplace(Basis[i]);
            }
        }

        /// <summary>
        /// Alots the best weight to every basis file, stores the resulting coefs and returns them.
        /// Result and Error is only calculated if initialisation was successfull.
        /// </summary>
        /// <param name="InputData">InputData</param>
        public float[] GetResult(float[] InputData)
        {
            return getResult(InputData, false, out _);
        }

        public float[] GetResult(float[] InputData, out float Error)
        {
            return getResult(InputData, true, out Error);
        }

        private float[] getResult(float[] InputData, bool CalculateError, out float Error)
        {
            Error = 0;
            // Returns null without computing if Init was not called or failed; callers must handle
            // null.
            if (!MatrixOk)
            {
                return null;
            }

            //reinitialise CVector
            for (var i = 0; i < NumberOfBasisArrays; i++)
            {
                CVector[i] = 0;
            }

            try
            {
                for (var i = 0; i < ArraySize; i++)
                {
                    var Temp = InputData[i];
                    for (var j = 0; j < NumberOfBasisArrays; j++)
                    {
                        // CVector[j] becomes the dot product of the input with basis j, which is
                        // the right-hand side of the normal equations.
                        CVector[j] = CVector[j] + Temp * Basis[j][i];
                    }
                }

                if (NumberOfBasisArrays > 1)
                {
                    //solve Linear equation system -> Result of LES is transformed to pixel basis, results stored in CVector
                    NumericalRecipes.Lubksb(Matrix, NumberOfBasisArrays, indx, CVector);
                }
                else //special case one basis vector - no need to use linear solver framework
                {
                    CVector[0] = CVector[0] / Matrix[0];
                }

                //store weighting coefs in results field Result
                for (var i = 0; i < NumberOfBasisArrays; i++)
                {
                    // Result is a field and is returned by reference, so the next call overwrites
                    // arrays returned earlier.
                    Result[i] = CVector[i];
                }

                if (CalculateError)
                {
                    //calculate Squared Error
                    var sDist = 0f;
                    for (var j = 0; j < ArraySize; j++)
                    {
                        double dd = InputData[j];
                        for (var i = 0; i < NumberOfBasisArrays; i++)
                        {
                            dd = dd - CVector[i] * Basis[i][j];
                        }

                        sDist += MathBasics.SafeDoubleToFloat(dd * dd);
                    }

                    // RMS of the residual over all samples, e.g. residuals 1 and -1 over 2 samples
                    // give sqrt(2/2) = 1.
                    Error = MathBasics.SafeDoubleToFloat(Math.Sqrt(sDist / ArraySize));
                }
            }
            catch (Exception Ex)
            {
                // On failure the coefficients and the error become zero rather than throwing, so a
                // zero result cannot be told apart from a failed fit.
                Logger.LogWithCall(Ex.ToString(), LogLevel.Warning);
                for (var i = 0; i < NumberOfBasisArrays; i++)
                {
                    Result[i] = 0;
                }
                if (CalculateError)
                {
                    Error = 0;
                }
            }

            return Result;
        }            
        #endregion
    }
}
