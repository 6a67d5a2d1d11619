namespace ElvoTra.Base.Persistence.WipFileWriter
{
	/// <summary>
	/// The category of an image written to a file.
	/// </summary>
	public enum ImageDataCategory
	{
		Mask, // simple version of region map
		RegionMap ,
		RelativeZPosition,
		AbsoluteZPosition,
		SEMImage,
		Overlay
	}
}
