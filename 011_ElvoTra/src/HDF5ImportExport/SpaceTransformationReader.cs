/*
 * Reads a space transformation from an HDF5 group. The cube size must have three entries, and the
 * first pixel position is always read. Each direction vector is read only for an axis with more
 * than one pixel, and every vector that is read must hold three values.
 */
using System.Linq;
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
	static class SpaceTransformationReader
	{
		public static SpaceTransformation Read(HDF5GroupId transformationGroup)
		{
			var cubeSize = h5oiwtFile.ReadDataArray<int>(transformationGroup, TransformationWriter.DimensionSizesName);
			if (cubeSize.Length != 3)
				throw new HDF5WITFileException($"Space Transformation cubeSize must be 3 long (is {cubeSize.Length})");

			var firstPixelPosition = h5oiwtFile.ReadDataArray<double>(transformationGroup, SpaceTransformationWriter.FirstPixelPositionName);

			// Directions of axes with size 1 stay null here, even though the writer stores zero
			// vectors for them.
			double[] firstDirection = null;
			if(cubeSize[0]>1)
				firstDirection = h5oiwtFile.ReadDataArray<double>(transformationGroup, SpaceTransformationWriter.FirstDirectionName);

			double[] secondDirection = null;
			if (cubeSize[1] > 1)
				secondDirection = h5oiwtFile.ReadDataArray<double>(transformationGroup, SpaceTransformationWriter.SecondDirectionName);

			double[] thirdDirection = null;
			if (cubeSize[2] > 1)
				thirdDirection = h5oiwtFile.ReadDataArray<double>(transformationGroup, SpaceTransformationWriter.ThirdDirectionName);

			// Null entries are skipped, so only the vectors actually read are length-checked.
			if(new double[][] { firstPixelPosition, firstDirection, secondDirection, thirdDirection }
				.Where(a=> a!= null).Any(a=> a.Length != 3))
				throw new HDF5WITFileException("Space Transformation pixelZero / all scanDir must be 3 long");

			return new SpaceTransformation(new CubeSize(cubeSize[0], cubeSize[1], cubeSize[2]), firstPixelPosition, firstDirection, secondDirection, thirdDirection);
		}
	}
}
