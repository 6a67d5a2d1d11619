/*
 * Pairs a scan's geometry with its pixel resolution. Both are assigned once in the constructor
 * without checks, so null arguments are stored as given.
 */
namespace ElvoTra.COM.Sequencer
{
	public class GeometryAndResolutionSettings
	{
		public GeometryAndResolutionSettings(ScanGeometrySettings aScanGeometry, ScanResolutionSettings aScanResolution)
		{
			ScanGeometry = aScanGeometry;
			ScanResolution = aScanResolution;
		}

		public ScanResolutionSettings ScanResolution { get; }
		public ScanGeometrySettings ScanGeometry { get; }
	}
}
