/*
 * Writes an RGB color transformation into an HDF5 node as its base dimension data only, with no
 * data of its own.
 */
using ElvoTra.ImportExportExchange;

namespace ElvoTra.HDF5ImportExport
{
	public static class ColorTransformationRGBWriter
	{
		public static void Write(this ColorTransformationRGB bitmapTransformation, HDF5Id aNodeId)
		{
			TransformationWriter.WriteTransformationBase(bitmapTransformation, aNodeId);
		}
	}
}
