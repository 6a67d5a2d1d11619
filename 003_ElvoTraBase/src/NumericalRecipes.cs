using System;

namespace ElvoTra.Base
{
    /// <summary>
    /// LU decomposition with partial (implicitly scaled) pivoting and the matching back
    /// substitution. Matrices are n*n arrays stored row by row: a[row * n + column].
    /// </summary>
    public static class NumericalRecipes
    {
        private const double tiny = 1.0e-20;

        /// <summary>
        /// Replaces a by its LU decomposition; indx receives the row permutation and d is +1 or -1
        /// for an even or odd number of row exchanges. False when a row is all zeros (singular).
        /// </summary>
        public static bool Ludcmp(double[] a, int n, int[] indx, out double d)
        {
            d = 1.0;
            var scale = new double[n];
            for (int i = 0; i < n; i++)
            {
                double big = 0.0;
                for (int j = 0; j < n; j++)
                    big = Math.Max(big, Math.Abs(a[i * n + j]));
                if (big == 0.0)
                    return false;
                scale[i] = 1.0 / big;
            }
            for (int j = 0; j < n; j++)
            {
                for (int i = 0; i < j; i++)
                {
                    double sum = a[i * n + j];
                    for (int k = 0; k < i; k++)
                        sum -= a[i * n + k] * a[k * n + j];
                    a[i * n + j] = sum;
                }
                double big = 0.0;
                int imax = j;
                for (int i = j; i < n; i++)
                {
                    double sum = a[i * n + j];
                    for (int k = 0; k < j; k++)
                        sum -= a[i * n + k] * a[k * n + j];
                    a[i * n + j] = sum;
                    double figureOfMerit = scale[i] * Math.Abs(sum);
                    if (figureOfMerit >= big)
                    {
                        big = figureOfMerit;
                        imax = i;
                    }
                }
                if (j != imax)
                {
                    for (int k = 0; k < n; k++)
                    {
                        double swap = a[imax * n + k];
                        a[imax * n + k] = a[j * n + k];
                        a[j * n + k] = swap;
                    }
                    d = -d;
                    scale[imax] = scale[j];
                }
                indx[j] = imax;
                if (a[j * n + j] == 0.0)
                    a[j * n + j] = tiny;
                if (j != n - 1)
                {
                    double factor = 1.0 / a[j * n + j];
                    for (int i = j + 1; i < n; i++)
                        a[i * n + j] *= factor;
                }
            }
            return true;
        }

        public static bool Ludcmp(float[] a, int n, int[] indx, out double d)
        {
            var copy = Array.ConvertAll(a, x => (double)x);
            bool ok = Ludcmp(copy, n, indx, out d);
            copyBack(copy, a);
            return ok;
        }

        /// <summary>
        /// Solves a x = b with a and indx from Ludcmp; b is replaced by x.
        /// </summary>
        public static void Lubksb(double[] a, int n, int[] indx, double[] b)
        {
            int firstNonZero = -1;
            for (int i = 0; i < n; i++)
            {
                int ip = indx[i];
                double sum = b[ip];
                b[ip] = b[i];
                if (firstNonZero >= 0)
                {
                    for (int j = firstNonZero; j < i; j++)
                        sum -= a[i * n + j] * b[j];
                }
                else if (sum != 0.0)
                {
                    firstNonZero = i;
                }
                b[i] = sum;
            }
            for (int i = n - 1; i >= 0; i--)
            {
                double sum = b[i];
                for (int j = i + 1; j < n; j++)
                    sum -= a[i * n + j] * b[j];
                b[i] = sum / a[i * n + i];
            }
        }

        public static void Lubksb(float[] a, int n, int[] indx, float[] b)
        {
            var bCopy = Array.ConvertAll(b, x => (double)x);
            Lubksb(Array.ConvertAll(a, x => (double)x), n, indx, bCopy);
            copyBack(bCopy, b);
        }

        /// <summary>
        /// For a matrix decomposed by Ludcmp: false when a pivot is negligible against the largest
        /// one, that is when the rows are (nearly) linearly dependent.
        /// </summary>
        public static bool CheckLinearDependency(double[] a, int n)
        {
            double largest = 0.0;
            for (int i = 0; i < n; i++)
                largest = Math.Max(largest, Math.Abs(a[i * n + i]));
            for (int i = 0; i < n; i++)
            {
                if (Math.Abs(a[i * n + i]) <= largest * 1e-12)
                    return false;
            }
            return true;
        }

        private static void copyBack(double[] aSource, float[] aTarget)
        {
            for (int i = 0; i < aTarget.Length; i++)
                aTarget[i] = (float)aSource[i];
        }
    }
}
