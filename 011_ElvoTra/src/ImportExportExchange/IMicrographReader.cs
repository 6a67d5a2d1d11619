using System;
using System.Linq;

namespace ElvoTra.ImportExportExchange
{
	/// <summary>
	/// Allows to read micrographs from a file or another data source.
	/// Clients of this interface should call Dispose once when they are finished with the reader.
	/// </summary>
	/// <threadsafety static="false" instance="false"/>
	public interface IMicrographReader : IDisposable
	{
		/// <summary>
		/// Image meta data without the actual image.
		/// </summary>
		Micrograph Micrograph { get; }

		/// <summary>
		/// Reads an RGB micrograph, scanlins order is top to bottom.
		/// The left upper border pixel of the micrograph has the coordinates (0,0). 
		/// The caller of this method must make sure that only micrograph lines are requested
		/// that are inside of the micrograph bounds defined by Micrograph.
		/// Micrograph contains the datamode that determines if an color image is stored or a single grayscale channel.
		/// </summary>
		/// <returns>An array containing RGB values of all requested micrograph lines. If the micrograph containes a single 
		/// grayscale channel, the channels R and G are omitted. Values from 0 to 255. Not normalized. gamma = 1.</returns>
		byte[] ReadRGBImageLines(int startLine, int nrOfLines);
	}
}
