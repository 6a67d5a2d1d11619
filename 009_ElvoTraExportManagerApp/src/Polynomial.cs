namespace ElvoTra.ExportManagerApp
{
    static class Polynomial
    {
        /// <summary>
        /// The polynomial's value at each bin 0 … aSize - 1; aPolynom holds the coefficients from
        /// the constant term up, e.g. {500, 0.5} gives 500, 500.5, 501, …
        /// </summary>
        public static double[] CreateXData(double[] aPolynom, int aSize)
        {
            var result = new double[aSize];
            for (int bin = 0; bin < aSize; bin++)
            {
                double power = 1;
                foreach (var coefficient in aPolynom)
                {
                    result[bin] += coefficient * power;
                    power *= bin;
                }
            }
            return result;
        }
    }
}
