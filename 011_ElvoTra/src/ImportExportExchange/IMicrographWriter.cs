using System;

namespace ElvoTra.ImportExportExchange
{
	/// <summary>
	/// Allows to write micrographs to a file or some other target.
	/// Clients of this interface should call Dispose once when they are finished with the writer.
	/// </summary>
	/// <threadsafety static="false" instance="false"/>
	public interface IMicrographWriter : IDisposable
	{
		/// <summary>
		/// Stores a micrograph, scanlins order is top to bottom.
		/// The left upper border pixel of the micrograph has the coordinates (0,0). 
		/// The color range of the rgbData is 0...255.
		/// </summary>
		void WriteRGBImageLines(int startLine, int nrOfLines, byte[] rgbData);
	}
}
