using System.Linq;

namespace ElvoTra.ImportExportExchange
{
	/// <summary>
	/// Allows to read topographies from a file or another data source.
	/// </summary>
	public interface ITopographyReader
	{
		/// <summary>
		/// Image meta data without the actual image.
		/// </summary>
		Topography Topography { get; }

		/// <summary>
		/// Reads the Topography, scanlins order is top to bottom and in unit µm.
		/// The left upper border pixel of the image has the coordinates (0,0). 
		/// The caller of this method must make sure that only microscopy image lines are requested
		/// that are inside of the topography bounds defined by ImageMeta.
		/// </summary>
		float[] ReadImageLines(int startLine, int nrOfLines);
	}
}
