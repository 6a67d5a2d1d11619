namespace ElvoTra.Base
{
    /// <summary>
    /// Least-squares intensity scaling of one array onto another.
    /// </summary>
    public static class SimpleFactorCorrection
    {
        /// <summary>
        /// The factor f that makes f * aArrayToScale come closest to aTarget (sum of squares);
        /// 0 when aArrayToScale is all zero.
        /// </summary>
        public static double GetCorrectionFactor(float[] aTarget, float[] aArrayToScale)
        {
            double product = 0;
            double square = 0;
            for (int i = 0; i < aArrayToScale.Length; i++)
            {
                product += (double)aTarget[i] * aArrayToScale[i];
                square += (double)aArrayToScale[i] * aArrayToScale[i];
            }
            return square > 1e-30 ? product / square : 0;
        }

        /// <summary>
        /// Scales aArrayToFit in place onto aTarget; a factor of zero or below leaves it as it is.
        /// </summary>
        public static void FitArrayToAnotherInplace(float[] aArrayToFit, float[] aTarget)
        {
            double factor = GetCorrectionFactor(aTarget, aArrayToFit);
            if (factor <= 0)
                return;
            for (int i = 0; i < aArrayToFit.Length; i++)
                aArrayToFit[i] = (float)(aArrayToFit[i] * factor);
        }
    }
}
