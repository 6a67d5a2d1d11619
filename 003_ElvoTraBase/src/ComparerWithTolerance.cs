/*
 * Provides a non-generic IComparer for float or double that treats values closer than a tolerance
 * as equal and sorts null after any non-null value.
 */
using System;
using System.Collections;

namespace ElvoTra.Base
{
    public class ComparerWithTolerance
    {
        // Workaround because it is not possible to specify arbitrary number type T
        public static IComparer Create(float aTolerance)
        {
            return new ComparerWithToleranceGeneric<float>(aTolerance);
        }

        // Workaround because it is not possible to specify arbitrary number type T
        public static IComparer Create(double aTolerance)
        {
            return new ComparerWithToleranceGeneric<double>(aTolerance);
        }


        class ComparerWithToleranceGeneric<T> : IComparer where T : IComparable
        {
            readonly T tolerance;

            public ComparerWithToleranceGeneric(T aTolerance)
            {
                this.tolerance = aTolerance;
            }

            public int Compare(object x, object y)
            {
                if (x == null && y == null)
                    return 0;
                if (x == null && y != null)
                    return 1;
                if (x != null && y == null)
                    return -1;
                if (x != null && y != null)
                {
                    dynamic x2 = x;
                    dynamic y2 = y;

                    // dynamic lets the subtraction and the Math.Abs overload be chosen at run time
                    // for T; the test is strict, so with tolerance 0.1 the values 1.0 and 1.05
                    // compare as 0, while 1.0 and 1.2 fall through to CompareTo and give -1.
                    if (((T)Math.Abs(x2 - y2)).CompareTo(tolerance) < 0) // Math.Abs(x - y) < tolerance
                        return 0;

                    return x2.CompareTo(y2);
                }
                return 0;
            }
        }
    }
}
