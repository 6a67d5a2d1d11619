namespace ElvoTra.Base
{
    /// <summary>
    /// One level of a wavelet transform: approximation and detail coefficients of equal length.
    /// </summary>
    public class WaveletArray
    {
        public WaveletArray(int aArraySize)
        {
            ApproxArray = new float[aArraySize];
            DetailArray = new float[aArraySize];
        }

        public float[] ApproxArray { get; }
        public float[] DetailArray { get; }
        public int ArraySize => ApproxArray.Length;

        /// <summary>
        /// A copy of the same size with empty (zero) coefficients.
        /// </summary>
        public WaveletArray Clone() => new WaveletArray(ArraySize);
    }

    /// <summary>
    /// The coefficients of one transformed data set together with the settings they were made
    /// with, so transforms of equal settings can be combined.
    /// </summary>
    public class WaveletBufferInfo
    {
        public bool InvertWaveletFilter { get; set; }
        public WaveletKind WaveletKind { get; set; }
        public int NumberOfDataValues { get; set; }
        public int NumberOfIterations { get; set; }
        public WaveletBoundaryPolicy WaveletBoundaryPolicy { get; set; }
        public System.Collections.Generic.List<WaveletArray> WaveletArrayList { get; set; }

        public bool SettingsAreEqualTo(WaveletBufferInfo aOther)
        {
            return InvertWaveletFilter == aOther.InvertWaveletFilter && WaveletKind == aOther.WaveletKind && NumberOfDataValues == aOther.NumberOfDataValues
                   && NumberOfIterations == aOther.NumberOfIterations && WaveletBoundaryPolicy == aOther.WaveletBoundaryPolicy;
        }
    }
}
