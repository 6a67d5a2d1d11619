/*
 * Fits an input vector as a sum of basis vectors, each multiplied by its own polynomial in the
 * element positions x, by linear least squares. The caller first sets NumberOfBasisVectors and
 * VectorLength, then fills basis values, x positions and polynomial orders through the setters,
 * and every setter that changes the setup raises refillMatrix. InitMatrix then builds the
 * normal-equation matrix from a table of powers of x and LU-decomposes it through
 * NumericalRecipes. Only afterwards do GetResult, GetResultAndError, GetResultAndErrorExtrapolated
 * and GetWeights produce output; while refillMatrix is set or the matrix is unusable they return
 * without touching it. The unknowns are laid out basis by basis, so a basis of order n owns n+1
 * consecutive coefficients, one per power of x.
 */
using System;
using System.Collections.Generic;

namespace ElvoTra.Base
{
    /// <summary>
    /// Linear equation solving and error calculation.
    /// Vectors can have different polynomic slopes, when performing the linear optimisation procedure
    /// </summary>
    public class LinearEquationSolverWithPolynomCorrection
    {
        #region Private Fields
        private int numberOfBasisVectors;
        private int vectorLength;
        /// <summary>
        /// Polynomial degree per basis vector; basis j contributes polynomOrderArray[j]+1 unknowns,
        /// one for each power of x from 0 up to that degree.
        /// </summary>
        private int[] polynomOrderArray;

        /// <summary>
        /// Position x of each vector element, the variable of the polynomials; allocated
        /// zero-filled on the first SetXPosition call.
        /// </summary>
        private float[] xPositionArray;
        /// <summary>
        /// Divisor each basis vector was scaled by in NormalizeBasisSpectra, or 1 where its sum was
        /// too small to divide by.
        /// </summary>
        public float[] NormArray { get; private set; } = new float[0];

        /// <summary>
        /// Normal-equation matrix in row-major order, matrixDimension by matrixDimension,
        /// overwritten in place by its LU factors in InitMatrix.
        /// </summary>
        private float[] matrix = new float[0];
        /// <summary>
        /// All basis vectors in one flat array, with element i of basis j at j*vectorLength+i.
        /// </summary>
        private float[] basisArray;
        /// <summary>
        /// Total number of unknowns, the sum of (order+1) over all basis vectors.
        /// </summary>
        private int matrixDimension;

        /// <summary>
        /// Row permutation written by Ludcmp and needed again by every Lubksb call.
        /// </summary>
        private int[] indx = new int[0];
        /// <summary>
        /// Offset of each basis vector's first coefficient in the unknown vector; for example
        /// orders 1 and 0 give offsets 0 and 2 and a dimension of 3.
        /// </summary>
        private int[] basisStartIndexArray = new int[0];

        /// <summary>
        /// Powers of the positions, with x_k^j stored at j*vectorLength+k for j up to
        /// highestPolynomOrder.
        /// </summary>
        private float[] polynomLookupTable = new float[0];
        private bool matrixOk;
        /// <summary>
        /// Raised by every setter that changes the setup; while it is set InitMatrix rebuilds and
        /// the result methods return without output.
        /// </summary>
        private bool refillMatrix;
        private bool allPolynomOrdersEqualZero;
        /// <summary>
        /// Highest power held in polynomLookupTable, or -1 when the table must be rebuilt on the
        /// next InitMatrix.
        /// </summary>
        private int highestPolynomOrder;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts empty: arrays come later from the NumberOfBasisVectors and VectorLength setters
        /// and the first SetBasisVector and SetXPosition calls, and the -1 forces the power table
        /// to be built on the first InitMatrix.
        /// </summary>
        public LinearEquationSolverWithPolynomCorrection()
        {
            numberOfBasisVectors = 0;
            vectorLength = 0;
            refillMatrix = true;
            matrixOk = false;
            highestPolynomOrder = -1; //reset
            matrixDimension = 0;
        }
        #endregion

        #region Public Routines

        /// <summary>
        /// Builds and factorises the least-squares system for the current setup; it throws if basis
        /// values, x positions or orders were never supplied, and returns early when refillMatrix
        /// is clear, so repeated calls cost nothing.
        /// </summary>
        public void InitMatrix()
        {
            //Check for existence of all elements
            if (basisArray == null)
            {
                throw new Exception("basisArray = null");
            }
            if (xPositionArray == null)
            {
                throw new Exception("xPositionArray = null");
            }
            if (polynomOrderArray == null)
            {
                throw new Exception("polynomOrderArray = null");
            }

            //only reinitialize if setup data has changed
            if (!refillMatrix)
            {
                return;
            }

            //calculate matrix dimensions and build basisStartIndex indexing array
            basisStartIndexArray = new int[numberOfBasisVectors];
            matrixDimension = 0;
            var lMaxPolynomDegree = 0;

            int i;
            // One pass finds the largest degree and gives each basis vector its block of
            // consecutive unknowns.
            for (i = 0; i < numberOfBasisVectors; i++)
            {
                if (lMaxPolynomDegree < polynomOrderArray[i])
                {
                    lMaxPolynomDegree = polynomOrderArray[i];
                }
                basisStartIndexArray[i] = matrixDimension;
                matrixDimension = matrixDimension + polynomOrderArray[i] + 1;
            }

            //high polynomic orders invalidates polynomLookupTable
            if (highestPolynomOrder == -1 || lMaxPolynomDegree > highestPolynomOrder)
            {
                // A table built for a lower degree lacks needed rows and is dropped; one built for
                // a higher degree is kept and its extra rows go unused.
                polynomLookupTable = new float[0];
                highestPolynomOrder = -1;
            }

            if (highestPolynomOrder == -1)
            {
                // The table has (degree+1)*vectorLength entries; Math.Pow gives x^0 = 1 for every
                // element, so an order-0 basis is fitted with a plain scale factor.
                highestPolynomOrder = lMaxPolynomDegree;
                polynomLookupTable = new float[(highestPolynomOrder + 1) * vectorLength];

                //fill overhead table as (x[i])^j
                //the vector index i has first priority (x is arbitrary vector position value)
                //the polynomial order j has second priority (polynom can have arbitrary degree)
                for (var j = 0; j <= highestPolynomOrder; j++)
                {
                    for (var k = 0; k < vectorLength; k++)
                    {
                        polynomLookupTable[j * vectorLength + k] = (float)Math.Pow(GetXPosition(k), j);
                    }
                }
            }

            //allocate new matrices
            matrix = new float[matrixDimension * matrixDimension];
            // indx is sized for the new dimension; the matrix allocated just before is filled
            // completely by the loops below.
            indx = new int[matrixDimension];

            //now fill matrix = basis transposed times basis with vector elements multiplied with 
            //polynomial elements for each basis set
            int n, m, v, w, col;
            float sum;
            // Entry (row, col) for basis v at power n and basis w at power m is the sum over
            // elements of b_v(i)*x_i^n * b_w(i)*x_i^m, the dot product of two design columns, so
            // the matrix is symmetric.
            for (v = 0; v < numberOfBasisVectors; v++)
            {
                for (n = 0; n <= polynomOrderArray[v]; n++)
                {
                    //row index of the above matrix can be calculated from the following:
                    //index = sum from i to n-1 over basisStartIndex-increments 
                    int row;
                    unchecked { row = basisStartIndexArray[v] + n; }

                    for (w = 0; w < numberOfBasisVectors; w++)
                    {
                        for (m = 0; m <= polynomOrderArray[w]; m++)
                        {
                            unchecked
                            {
                                col = basisStartIndexArray[w] + m;
                            }

                            sum = 0;
                            for (i = 0; i < vectorLength; i++)
                            {
                                sum = sum + GetBasisVector(v, i) * GetBasisVector(w, i) *
                                    polynomLookupTable[n * vectorLength + i] * polynomLookupTable[m * vectorLength + i];
                            }

                            unchecked
                            {
                                matrix[matrixDimension * row + col] = sum;
                            }
                        }
                    }
                }
            }

            //see, if all polynomOrders are zero -> do not have to do back-transformation of results
            allPolynomOrdersEqualZero = true;
            // When every order is zero each unknown is a plain basis weight, which GetWeights uses
            // to skip evaluating polynomials.
            for (i = 0; i < numberOfBasisVectors; i++)
            {
                if (polynomOrderArray[i] != 0)
                {
                    allPolynomOrdersEqualZero = false;
                }
            }

            //reset refill matrix
            refillMatrix = false;

            //now solve matrix equations
            if (matrixDimension == 1 && Math.Abs(matrix[0]) > 1e-30)
            {
                //trivial case 1D matrix
                matrixOk = true;
            }
            else
            {
                // A larger system is LU-decomposed in place for later back substitution; a zero
                // dimension, a tiny single entry or a failed decomposition all leave matrixOk
                // false, and since refillMatrix is already cleared, further InitMatrix calls
                // return early until a setter changes the setup.
                if (matrixDimension > 1 && NumericalRecipes.Ludcmp(matrix, matrixDimension, indx, out var lD))
                {
                    matrixOk = true;
                }
                else
                {
                    matrixOk = false;
                }
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// True once InitMatrix produced a usable matrix; it is not cleared by later setup changes,
        /// which is why the result methods also check refillMatrix.
        /// </summary>
        public bool MatrixOK => matrixOk;

        public int VectorLength
        {
            get => vectorLength;
            set
            {
                // A new length discards basis values and x positions, which must then be set again
                // element by element; assigning the current length keeps them.
                if (vectorLength != value)
                {
                    vectorLength = value;

                    //setup invalid;
                    basisArray = null;
                    xPositionArray = null;

                    refillMatrix = true;
                }
            }
        }

        public int NumberOfBasisVectors
        {
            get => numberOfBasisVectors;
            set
            {
                if (numberOfBasisVectors != value)
                {
                    // A new count discards basis values, resets every order to 0 and allocates a
                    // fresh NormArray, but keeps x positions; since the count starts at 0,
                    // polynomOrderArray stays null until a nonzero count is assigned.
                    numberOfBasisVectors = value;

                    //setup invalid;
                    basisArray = null;

                    //reset arrays
                    polynomOrderArray = new int[numberOfBasisVectors];
                    NormArray = new float[numberOfBasisVectors];
                    for (var i = 0; i < numberOfBasisVectors; i++)
                    {
                        polynomOrderArray[i] = 0;
                    }

                    refillMatrix = true;
                }
            }
        }

        /// <summary>
        /// Returns -1 instead of throwing when no orders exist or the index is out of range.
        /// </summary>
        public int GetPolynomOrder(int aBasisIndex)
        {
            if (polynomOrderArray == null)
            {
                return -1;
            }

            if (aBasisIndex < 0)
            {
                return -1;
            }

            if (aBasisIndex >= numberOfBasisVectors)
            {
                return -1;
            }

            return polynomOrderArray[aBasisIndex];
        }

        /// <summary>
        /// Invalid indices are ignored silently; only an actual change marks the matrix for
        /// rebuilding.
        /// </summary>
        public void SetPolynomOrder(int aBasisIndex, int aPolynomOrder)
        {

            if (polynomOrderArray == null)
            {
                return;
            }

            if (aBasisIndex < 0)
            {
                return;
            }

            if (aBasisIndex >= numberOfBasisVectors)
            {
                return;
            }

            if (polynomOrderArray[aBasisIndex] != aPolynomOrder)
            {
                polynomOrderArray[aBasisIndex] = aPolynomOrder;

                refillMatrix = true;
            }
        }

        /// <summary>
        /// Unlike SetPolynomOrder, throws when no order array exists yet.
        /// </summary>
        public void SetAllPolynomOrdersTo(int aPolynomOrder)
        {
            if (polynomOrderArray == null)
            {
                throw new Exception("polynomOrderArray = null !");
            }

            //reset arrays
            for (var i = 0; i < numberOfBasisVectors; i++)
            {
                if (polynomOrderArray[i] != aPolynomOrder)
                {
                    polynomOrderArray[i] = aPolynomOrder;
                    refillMatrix = true;
                }
            }
        }
        #endregion

        #region Vector Accessors

        /// <summary>
        /// Throws on an out-of-range index and before any basis value was set.
        /// </summary>
        public float GetBasisVector(int aBasisIndex, int aIndex)
        {
            if (basisArray == null || aBasisIndex < 0 || aBasisIndex >= numberOfBasisVectors || aIndex < 0 || aIndex >= vectorLength)
            {
                throw new Exception("TSolveLinearVectorEquationWithPolynomCorrection::SetBasisVector basisarray null or arguments outside ranges (" +
                    aBasisIndex + " " + aIndex + ")");
            }

            return basisArray[aBasisIndex * vectorLength + aIndex];
        }

        /// <summary>
        /// The whole flat basis is allocated zero-filled on first use, so elements never set count
        /// as 0; only a changed value marks the matrix for rebuilding.
        /// </summary>
        public void SetBasisVector(int aBasisIndex, int aIndex, float aValue)
        {
            if ((aBasisIndex < 0) || (aBasisIndex >= numberOfBasisVectors) || (aIndex < 0) ||
                (aIndex >= vectorLength))
            {
                throw new Exception("TSolveLinearVectorEquationWithPolynomCorrection::SetBasisVector arguments outside ranges (" + aBasisIndex + " " +
                    aIndex + ")");
            }

            if (basisArray == null || basisArray[aBasisIndex * vectorLength + aIndex] != aValue)
            {
                if (basisArray == null)
                {
                    basisArray = new float[numberOfBasisVectors * vectorLength];
                    for (var i = 0; i < numberOfBasisVectors * vectorLength; i++)
                    {
                        basisArray[i] = 0;
                    }
                }

                basisArray[aBasisIndex * vectorLength + aIndex] = aValue;

                refillMatrix = true;
            }
        }

        /// <summary>
        /// Out-of-range indices yield 0, but a missing position array throws.
        /// </summary>
        public float GetXPosition(int aIndex)
        {
            if (xPositionArray == null)
            {
                throw new Exception("Position Array = 0");
            }

            if (aIndex < 0)
            {
                return 0;
            }

            if (aIndex >= vectorLength)
            {
                return 0;
            }

            return xPositionArray[aIndex];
        }

        /// <summary>
        /// Out-of-range indices are ignored; a changed position also sets highestPolynomOrder to -1
        /// so the power table is rebuilt with the new x.
        /// </summary>
        public void SetXPosition(int aIndex, float aXPosition)
        {

            if (aIndex < 0)
            {
                return;
            }

            if (aIndex >= vectorLength)
            {
                return;
            }

            if (xPositionArray == null || xPositionArray[aIndex] != aXPosition)
            {
                if (xPositionArray == null)
                {
                    xPositionArray = new float[vectorLength];
                    for (var i = 0; i < vectorLength; i++)
                    {
                        xPositionArray[i] = 0;
                    }
                }

                xPositionArray[aIndex] = aXPosition;

                refillMatrix = true;
                highestPolynomOrder = -1;
            }
        }
        #endregion

        #region GetResultOperations

        /// <summary>
        /// Computes the least-squares coefficients for InputVector into ResultArray in the layout
        /// of basisStartIndexArray, and leaves ResultArray untouched unless InitMatrix succeeded
        /// after the last setup change. ResultArray is created with matrixDimension entries when
        /// null, otherwise it needs at least that many; InputVector needs vectorLength entries.
        /// </summary>
        public void GetResult(float[] InputVector, ref float[] ResultArray)
        {
            if (!matrixOk)
            {
                return;
            }
            if (refillMatrix)
            {
                return;
            }

            if (basisArray == null)
            {
                throw new Exception("basisArray=null");
            }
            if (polynomOrderArray == null)
            {
                throw new Exception("polynomOrderArray=null");
            }
            if (ResultArray == null)
            {
                //no Resultarray, so create one
                ResultArray = new float[matrixDimension];
            }

            // initialize first column of Mcorrect matrix
            for (var i = 0; i < matrixDimension; i++)
            {
                ResultArray[i] = 0;
            }

            int i1, j, k;
            float thetaij;
            try
            {
                // Builds the right-hand side: unknown (j,k) collects y_i * b_j(i) * x_i^k over all
                // elements, matching the columns used in the matrix.
                for (float x = 0; x < vectorLength; x++)
                {
                    i1 = (int)x;
                    var y = InputVector[i1];

                    // Add Theta[j]*polynom(x(i))*Phi[i,j] to Mcorrect
                    for (j = 0; j < NumberOfBasisVectors; j++)
                    {
                        for (k = 0; k <= polynomOrderArray[j]; k++)
                        {
                            var colM2 = basisStartIndexArray[j] + k;
                            thetaij = y * basisArray[j * vectorLength + i1] *
                                polynomLookupTable[k * vectorLength + i1];
                            ResultArray[colM2] += thetaij;
                        }
                    }
                }

                // Lubksb overwrites the right-hand side with the solution using the stored LU
                // factors and indx; a single unknown is a plain division. Example: one basis [1,1]
                // of order 0 with input [2,4] gives matrix 2, right-hand side 6 and coefficient 3.
                if (matrixDimension > 1)
                {
                    NumericalRecipes.Lubksb(matrix, matrixDimension, indx, ResultArray);
                }
                else
                {
                    ResultArray[0] = ResultArray[0] / matrix[0];
                }

            }
            catch
            {
                // Any exception during accumulation or solving leaves an all-zero result instead
                // of propagating.
                for (var i = 0; i < matrixDimension; i++)
                {
                    ResultArray[i] = 0;
                }
            }
        }


        /// <summary>
        /// Fits InputVector on the current grid, then evaluates the fitted model at every position
        /// of xArrayOriginal with the caller's basisArrayOriginal, whose arrays need at least
        /// xArrayOriginal.Length entries each; OutputVector, when given, gets one value per such
        /// position.
        /// </summary>
        public void GetResultAndErrorExtrapolated(float[] InputVector, List<float[]> basisArrayOriginal, double[] xArrayOriginal, ref float[] ResultArray, float[] OutputVector, ref float Error)
        {
            if (!matrixOk)
            {
                return;
            }
            if (refillMatrix)
            {
                return;
            }

            GetResult(InputVector, ref ResultArray);
            Error = 0;

            int i1, j, k;

            if (polynomOrderArray == null)
            {
                throw new Exception("polynomOrderArray=null");
            }
            if (ResultArray == null)
            {
                throw new Exception("ResultArray=null");
            }

            var dimx = xArrayOriginal.Length;

            float erg;
            try
            {
                // Powers come from Math.Pow here because polynomLookupTable only holds the fit
                // grid's positions; each value is the sum over j and k of c_jk * b_j(i) * x_i^k.
                for (var i = 0; i < dimx; i++)
                {
                    erg = 0;

                    i1 = i;

                    for (j = 0; j < NumberOfBasisVectors; j++)
                    {
                        for (k = 0; k <= polynomOrderArray[j]; k++)
                        {
                            var colM2 = basisStartIndexArray[j] + k;

                            erg += ResultArray[colM2] * basisArrayOriginal[j][i1] *
                                (float)Math.Pow(xArrayOriginal[i1], k);
                        }
                    }

                    if (OutputVector != null)
                    {
                        OutputVector[i] = erg;
                    }
                }
            }
            catch
            {
                Error = 0;
            }
        }

        /// <summary>
        /// Fits InputVector, rebuilds the model value of each element into OutputVector when given,
        /// and sets Error to the root-mean-square residual; any exception sets Error to 0.
        /// </summary>
        public void GetResultAndError(float[] InputVector, ref float[] ResultArray, float[] OutputVector, ref float Error)
        {
            if (!matrixOk)
            {
                return;
            }
            if (refillMatrix)
            {
                return;
            }

            GetResult(InputVector, ref ResultArray);

            if (basisArray == null)
            {
                throw new Exception("basisArray=null");
            }
            if (polynomOrderArray == null)
            {
                throw new Exception("polynomOrderArray=null");
            }
            if (ResultArray == null)
            {
                throw new Exception("ResultArray=null");
            }

            int i1, j, k;
            try
            {
                var sum = 0f;
                for (float x = 0; x < vectorLength; x++)
                {
                    i1 = (int)x;
                    var erg = 0f;

                    for (j = 0; j < NumberOfBasisVectors; j++)
                    {
                        for (k = 0; k <= polynomOrderArray[j]; k++)
                        {
                            var colM2 = basisStartIndexArray[j] + k;

                            erg += ResultArray[colM2] * basisArray[j * vectorLength + i1] *
                                polynomLookupTable[k * vectorLength + i1];
                        }
                    }

                    sum += (InputVector[i1] - erg) * (InputVector[i1] - erg);
                    if (OutputVector != null)
                    {
                        OutputVector[i1] = erg;
                    }
                }
                // Example: input [2,4] fitted by [3,3] leaves residuals -1 and 1, so the squared
                // sum 2 over 2 elements gives Error 1.
                Error = (float)Math.Sqrt(sum / vectorLength);
            }
            catch
            {
                Error = 0;
            }
        }

        /// <summary>
        /// Turns coefficients from GetResult into one weight per basis vector: the sum over
        /// elements of that basis vector times its fitted polynomial. WeightArray needs
        /// NumberOfBasisVectors entries, and ResultArray must come from a fit with the current
        /// setup.
        /// </summary>
        public void GetWeights(float[] ResultArray, float[] WeightArray)
        {
            int j, k, i;
            float eps;

            if (!matrixOk)
            {
                return;
            }
            if (refillMatrix)
            {
                return;
            }
            if (basisArray == null)
            {
                throw new Exception("basisArray=null");
            }
            if (polynomOrderArray == null)
            {
                throw new Exception("polynomOrderArray=null");
            }

            // With only constant terms the coefficients are copied unchanged.
            if (allPolynomOrdersEqualZero)
            {
                //simply copy ResultArray to WeightArray and return
                for (j = 0; j < NumberOfBasisVectors; j++)
                {
                    WeightArray[j] = ResultArray[j];
                }
                return;
            }

            // Example: basis [1,1] of order 1 at x 0 and 1 with coefficients 2 and 3 gives
            // polynomial values 2 and 5, so the weight is 1*2 + 1*5 = 7.
            for (j = 0; j < NumberOfBasisVectors; j++)
            {
                eps = 0;
                for (i = 0; i < vectorLength; i++)
                {
                    var Temp = 0f;
                    //build polynom for [basis] (index k*vectorLength+i)
                    for (k = 0; k <= polynomOrderArray[j]; k++)
                    {
                        var col2 = basisStartIndexArray[j] + k;

                        Temp += ResultArray[col2] * polynomLookupTable[k * vectorLength + i];
                    }
                    //multiply [basis] (index j*vectorLength+i)
                    eps += Temp * basisArray[j * vectorLength + i];
                }

                WeightArray[j] = eps;
            }
        }

        /// <summary>
        /// Scales each basis vector to a unit sum of absolute values and stores the divisor in
        /// NormArray, e.g. [1, -3] becomes [0.25, -0.75] with divisor 4; a sum of at most 1e-31
        /// leaves the vector unscaled with divisor 1. It does nothing without basis values, and
        /// since it edits them directly, InitMatrix must run again before results are available.
        /// </summary>
        public void NormalizeBasisSpectra()
        {
            if (basisArray == null)
            {
                return;
            }

            int i;
            for (var j = 0; j < NumberOfBasisVectors; j++)
            {
                var sum = 0f;
                for (i = 0; i < vectorLength; i++)
                {
                    sum = sum + Math.Abs(basisArray[j * vectorLength + i]);
                }
                if (Math.Abs(sum) > 1e-31)
                {
                    NormArray[j] = sum;
                    for (i = 0; i < vectorLength; i++)
                    {
                        basisArray[j * vectorLength + i] = basisArray[j * vectorLength + i] / sum;
                    }
                }
                else
                {
                    NormArray[j] = 1;
                }

                refillMatrix = true;
            }
        }
        #endregion
    }
}
