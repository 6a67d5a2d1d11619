/*
 * Reads a spectrum transformation from an HDF5 group as its point count, polynomial order and
 * coefficients. It rejects data whose coefficient count is not the order plus one.
 */
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
	public static class SpectrumTransformationReader
	{
		public static SpectrumTransformation Read(HDF5GroupId transformationGroup)
		{
			var nrOfDatapoints = h5oiwtFile.ReadDataValue<int>(transformationGroup, TransformationWriter.DimensionSizesName);
			var polynomialOrder = h5oiwtFile.ReadDataValue<int>(transformationGroup, SpectrumTransformationWriter.PolynomialOrderName);
			var polCoeffs = h5oiwtFile.ReadDataArray<double>(transformationGroup, SpectrumTransformationWriter.PolynomialCoefficientsName);
			// For example, order 3 needs 4 coefficients, and any other length throws.
			if(polCoeffs.Length != polynomialOrder + 1)
				throw new HDF5WITFileException($"SpectrumTransformation Polynomial Coefficients must be " +
					$"{polynomialOrder+1} long (is {polCoeffs.Length})");

			return new SpectrumTransformation(nrOfDatapoints, polCoeffs);
		}
	}
}
