using System.Collections.Generic;

namespace ElvoTra.Base
{
    /// <summary>
    /// Derivative of a spectrum from the neighbours two points away on each side: d[i] = (y[i+2] - y[i-2]) / 4.
    /// At the ends the index is clamped to the first or last point.
    /// </summary>
    public static class MathDerivationHelper
    {
        public static float[] DerivatePlusMinus2(this float[] aData)
        {
            var result = new float[aData.Length];
            int last = aData.Length - 1;
            for (int i = 0; i < aData.Length; i++)
            {
                int left = i - 2 < 0 ? 0 : i - 2;
                int right = i + 2 > last ? last : i + 2;
                result[i] = (aData[right] - aData[left]) / 4f;
            }
            return result;
        }

        /// <summary>
        /// Replaces the contents of each array by its derivative.
        /// </summary>
        public static void DerivatePlusMinus2AllInplace(params float[][] aArrays)
        {
            foreach (var array in aArrays)
            {
                var derived = array.DerivatePlusMinus2();
                derived.CopyTo(array, 0);
            }
        }

        public static void DerivatePlusMinus2AllInplace(this List<float[]> aArrays, params float[][] aMoreArrays)
        {
            DerivatePlusMinus2AllInplace(aArrays.ToArray());
            DerivatePlusMinus2AllInplace(aMoreArrays);
        }
    }
}
