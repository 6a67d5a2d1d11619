namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
    /// <summary>
    /// Describes an TSC-EDS Map element.
    /// </summary>
    public class EdsMapElement
    {
        /// <summary>
        /// Kept nullable so a map built without a palette reports Gamma as null.
        /// </summary>
        private readonly float? gamma;

        /// <summary>
        /// Initializes a new instance of the <see cref="EdsMapElement"/> class.
        /// </summary>
        /// <param name="name">The map name.</param>
        /// <param name="data">The data.</param>
        /// <param name="atomicNumber">The atomic number.</param>
        /// <param name="lowerValue">The lower value.</param>
        /// <param name="upperValue">The upper value.</param>
        public EdsMapElement(string name, float[] data, int atomicNumber, float lowerValue,
                             float upperValue)
        {
            Name = name;
            Data = data;
            AtomicNumber = atomicNumber;
            LowerValue = lowerValue;
            UpperValue = upperValue;
            gamma = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EdsMapElement"/> class.
        /// </summary>
        /// <param name="name">The map name.</param>
        /// <param name="data">The data.</param>
        /// <param name="atomicNumber">The atomic number.</param>
        /// <param name="xrayLine">The X-ray line.</param>
        /// <param name="lowerValue">The lower value.</param>
        /// <param name="upperValue">The upper value.</param>
        public EdsMapElement(string name, float[] data, int atomicNumber, string xrayLine,
                             float lowerValue, float upperValue)
            : this(name, data, atomicNumber, lowerValue, upperValue)
        {
            XrayLine = xrayLine;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EdsMapElement"/> class.
        /// </summary>
        /// <param name="name">The map name.</param>
        /// <param name="data">The data.</param>
        /// <param name="atomicNumber">The atomic number.</param>
        /// <param name="lowerValue">The lower value.</param>
        /// <param name="upperValue">The upper value.</param>
        /// <param name="lowerColor">The smallest palette color as RGB triplet.</param>
        /// <param name="upperColor">The greatest palette color as RGB triplet.</param>
        /// <param name="gamma">The palette gamma.</param>
        public EdsMapElement(string name, float[] data, int atomicNumber, float lowerValue,
                             float upperValue, byte[] lowerColor, byte[] upperColor, float gamma)
            : this(name, data, atomicNumber, lowerValue, upperValue)
        {
            // Colors must be RGB triplets; this constructor is the only place a palette can be
            // set, so every palette that is set has exactly three bytes per color.
            if (lowerColor == null || lowerColor.Length != 3)
            {
                throw new H5NORVOLORException("LowerColor array must not be null and its length must be 3");
            }
            if (upperColor == null || upperColor.Length != 3)
            {
                throw new H5NORVOLORException("UpperColor array must not be null and its length must be 3");
            }
            LowerColor = lowerColor;
            UpperColor = upperColor;
            this.gamma = gamma;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EdsMapElement"/> class.
        /// </summary>
        /// <param name="name">The map name.</param>
        /// <param name="data">The data.</param>
        /// <param name="atomicNumber">The atomic number.</param>
        /// <param name="xrayLine">The X-ray line.</param>
        /// <param name="lowerValue">The lower value.</param>
        /// <param name="upperValue">The upper value.</param>
        /// <param name="lowerColor">The smallest palette color as RGB triplet.</param>
        /// <param name="upperColor">The greatest palette color as RGB triplet.</param>
        /// <param name="gamma">The palette gamma.</param>
        public EdsMapElement(string name, float[] data, int atomicNumber, string xrayLine,
                             float lowerValue, float upperValue, byte[] lowerColor, byte[] upperColor,
                             float gamma)
            : this(name, data, atomicNumber, lowerValue, upperValue, lowerColor, upperColor, gamma)
        {
            XrayLine = xrayLine;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the data.
        /// </summary>
        public float[] Data { get; }

        /// <summary>
        /// Gets the atomic number.
        /// </summary>
        public int AtomicNumber { get; }

        /// <summary>
        /// Gets the lower value.
        /// </summary>
        public float LowerValue { get; }

        /// <summary>
        /// Gets the upper value.
        /// </summary>
        public float UpperValue { get; }

        /// <summary>
        /// Gets the X-ray line.
        /// </summary>
        public string XrayLine { get; }

        /// <summary>
        /// Gets the lower color.
        /// </summary>
        public byte[] LowerColor { get; }

        /// <summary>
        /// Gets the upper color.
        /// </summary>
        public byte[] UpperColor { get; }

        /// <summary>
        /// Gets the Gamma.
        /// </summary>
        public float? Gamma => gamma;
    }
}
