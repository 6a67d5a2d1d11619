/*
 * Stores a spectrum transformation in an HDF5 node: the base dimension data, the polynomial order
 * as a single value, and the coefficients as an array, under the names the reader looks up.
 */
using System.Linq;
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
	public static class SpectrumTransformationWriter
	{
		public static void Write(this SpectrumTransformation spectrumTransformation, HDF5Id aNodeId)
		{
			TransformationWriter.WriteTransformationBase(spectrumTransformation, aNodeId);
			h5oiwtFile.WriteDataValue(aNodeId, PolynomialOrderName, spectrumTransformation.PolynomialOrder);
			h5oiwtFile.WriteDataArray(aNodeId, PolynomialCoefficientsName, spectrumTransformation.PolynomialCoefficients.ToArray());
		}

		internal const string PolynomialOrderName = "Polynomial Order";
		internal const string PolynomialCoefficientsName = "Polynomial Coefficients";
	}
}
