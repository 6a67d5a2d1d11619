/*
 * Stores a space transformation in an HDF5 node: its base dimension data, the first pixel position
 * and three direction vectors. Each goes under a fixed dataset name that the reader shares.
 */
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
	public static class SpaceTransformationWriter
	{
		public static void Write(this SpaceTransformation spaceTransformation, HDF5Id aNodeId)
		{
			TransformationWriter.WriteTransformationBase(spaceTransformation, aNodeId);
			h5oiwtFile.WriteDataArray(aNodeId, FirstPixelPositionName, spaceTransformation.FirstPixelPosition);
			// A missing direction is written as a zero vector of three values, so all three
			// direction datasets always exist.
			h5oiwtFile.WriteDataArray(aNodeId, FirstDirectionName, spaceTransformation.FirstDirection ?? new double[3]);
			h5oiwtFile.WriteDataArray(aNodeId, SecondDirectionName, spaceTransformation.SecondDirection ?? new double[3]);
			h5oiwtFile.WriteDataArray(aNodeId, ThirdDirectionName, spaceTransformation.ThirdDirection ?? new double[3]);
		}

		internal const string FirstPixelPositionName = "First Pixel Position";
		internal const string FirstDirectionName = "First Direction";
		internal const string SecondDirectionName = "Second Direction";
		internal const string ThirdDirectionName = "Third Direction";
	}
}
