/*
 * Value holders that describe scan requests. Every property is get-only and set once by its
 * constructor, with no range or null checks. Area scans nest a GeometryAndResolutionSettings plus
 * an integration time, and stack scans wrap an area scan with a depth and a layer count. Depth
 * scans carry their own flat width, depth, angle and resolution. The stack and depth settings
 * store a UseSettings flag that these classes never evaluate.
 */
namespace ElvoTra.COM.Sequencer
{
	public class AreaScanSettings
	{
		public AreaScanSettings(GeometryAndResolutionSettings aGeometryAndResolutionSettings, double aIntegrationTime)
		{
			GeometryAndResolutionSettings = aGeometryAndResolutionSettings;
			IntegrationTime = aIntegrationTime;
		}

		public GeometryAndResolutionSettings GeometryAndResolutionSettings { get; }
		public double IntegrationTime { get; }
	}

	public class ScanResolutionSettings
	{
		public ScanResolutionSettings(int aWidthInPixels, int aHeightInPixels)
		{
			WidthInPixels = aWidthInPixels;
			HeightInPixels = aHeightInPixels;
		}

		public int WidthInPixels { get; }
		public int HeightInPixels { get; }
	}

	public class ScanGeometrySettings
	{
		public ScanGeometrySettings(double aWidthInMicrons, double aHeightInMicrons, double aGammaInDegrees)
		{
			WidthInMicrons = aWidthInMicrons;
			HeightInMicrons = aHeightInMicrons;
			GammaInDegrees = aGammaInDegrees;
		}

		public double WidthInMicrons { get; }
		public double HeightInMicrons { get; }
		public double GammaInDegrees { get; }
	}

	/// <summary>
	/// Refers to an AreaScanSettings instead of copying its values, so one instance can be shared.
	/// LayersPerScan and DepthInMicrons are stored as given, so zero or negative values are not
	/// rejected here.
	/// </summary>
	public class StackScanSettings
	{
		public StackScanSettings(double aDepthInMicrons, int aLayersPerScan, AreaScanSettings aAreaScanSettings, bool aUseSettings)
		{
			DepthInMicrons = aDepthInMicrons;
			LayersPerScan = aLayersPerScan;
			AreaScanSettings = aAreaScanSettings;
			UseSettings = aUseSettings;
		}

		public double DepthInMicrons { get; }
		public int LayersPerScan { get; }
		public AreaScanSettings AreaScanSettings { get; }
		public bool UseSettings { get; }
	}

	/// <summary>
	/// Unlike area scans, this class does not reuse ScanGeometrySettings; it pairs width with depth
	/// and takes its pixel counts from DepthScanResolutionSettings.
	/// </summary>
	public class DepthScanSettings
	{
		public DepthScanSettings(
			double aWidthInMicrons,
			double aDepthInMicrons,
			double aGammaInDegrees,
			DepthScanResolutionSettings aScanResolution,
			double aIntegrationTime,
			bool aUseSettings
			)
		{
			WidthInMicrons = aWidthInMicrons;
			DepthInMicrons = aDepthInMicrons;
			GammaInDegrees = aGammaInDegrees;
			ScanResolution = aScanResolution;
			IntegrationTime = aIntegrationTime;
			UseSettings = aUseSettings;
		}

		public double WidthInMicrons { get; }
		public double DepthInMicrons { get; }
		public double GammaInDegrees { get; }
		public double IntegrationTime { get; }
		public DepthScanResolutionSettings ScanResolution { get; }
		public bool UseSettings { get; }
	}

	public class DepthScanResolutionSettings
	{
		public DepthScanResolutionSettings(int aWidthInPixels, int aDepthInPixels)
		{
			WidthInPixels = aWidthInPixels;
			DepthInPixels = aDepthInPixels;
		}

		public int WidthInPixels { get; }
		public int DepthInPixels { get; }
	}

	/// <summary>
	/// Three coordinates stored as doubles, with no unit conversion or bounds check.
	/// </summary>
	public class CenterPositionSettings
	{
		public CenterPositionSettings(double aX, double aY, double aZ)
		{
			X = aX;
			Y = aY;
			Z = aZ;
		}

		public double X { get; }
		public double Y { get; }
		public double Z { get; }
	}
}
