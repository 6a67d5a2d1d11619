namespace ElvoTra.Base
{
    public static class Normalization
    {
        /// <summary>
        /// Divides the array by its area (the sum of its values) and returns that area, so the
        /// caller can scale back. An area of zero leaves the array unchanged.
        /// </summary>
        public static double NormalizeArea1Inplace(float[] aArray)
        {
            double area = 0;
            for (int i = 0; i < aArray.Length; i++)
            {
                area += aArray[i];
            }
            if (area != 0)
            {
                for (int i = 0; i < aArray.Length; i++)
                {
                    aArray[i] = (float)(aArray[i] / area);
                }
            }
            return area;
        }
    }
}
