using System;
using System.Linq;

namespace ElvoTra.ImportExportExchange
{
    /// <summary>
    /// Transformation of an entity (a spectrum) with spectral coordinates in nm
    /// </summary>
    public class SpectrumTransformation : TransformationBase
    {
        /// <summary>
        /// Name of this Transformation
        /// </summary>
        public const string TransformationName = "SpectrumTransformationNM";
        /// <summary>
        /// Polynomial coefficients describing the extend of this transformation
        /// </summary>
        public readonly System.Collections.Generic.IReadOnlyList<double> PolynomialCoefficients;

        /// <summary>
        /// Create the Transformation
        /// </summary>
        /// <param name="spectrumSize">The size of the spectrum (number of entries in the spectrum)</param>
        /// <param name="polynomialCoefficients">Polynomial coefficients describing the extend of this transformation. Given for 'degree'(i),x^i</param>
        public SpectrumTransformation(int spectrumSize, double[] polynomialCoefficients)
            : base(new[] { spectrumSize })
        {
            // At least one coefficient is needed, which gives polynomial order 0, a constant.
            // Coefficient i multiplies x^i, so (500, 0.1) maps entry 10 to 501 nm.
            if (polynomialCoefficients.Count() < 1)
            {
                throw new ArgumentException("polynomialCoefficients", "must be >= 1");
            }

            PolynomialCoefficients = polynomialCoefficients.ToList().AsReadOnly();
        }

        /// <summary>
        /// Name of this Transformation
        /// </summary>
        public override string Name => TransformationName;

        /// <summary>
        /// Concrete polynomial degree
        /// </summary>
        public int PolynomialOrder => PolynomialCoefficients.Count - 1;

        /// <summary>
        /// Concrete spectrum size
        /// </summary>
        public int SpectrumSize => DimensionSizes[0];
    }
}
