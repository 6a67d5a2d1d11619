/*
 * Parameter objects for the watershed. WatershedSettings carries the background level, the local
 * and master region factors, and the detection level, with defaults of 20, 0.6, 0.6 and 15.
 * NoiseOffsetWithMasterRegionFactor pairs the noise offset with the master factor for flooding.
 */
namespace ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects
{
    public class WatershedSettings
    {
        public WatershedSettings(double aBackgroundLevel = 20.0, double aLocalRegionFactor = 0.6, double aMasterRegionFactor = 0.6, double aDetectionLevel = 15.0)
        {
            this.BackgroundLevel = aBackgroundLevel;
            this.LocalRegionFactor = aLocalRegionFactor;
            this.MasterRegionFactor = aMasterRegionFactor;
            this.DetectionLevel = aDetectionLevel;
        }

        /// <summary>
        /// This is the only value that can change after construction, through SetBackgroundLevel.
        /// </summary>
        public double BackgroundLevel { get; private set; }

        public double LocalRegionFactor { get; }

        public double MasterRegionFactor { get; }

        public double DetectionLevel { get; }

        public void SetBackgroundLevel(double aBackgroundLevel) => this.BackgroundLevel = aBackgroundLevel;
    }

    public class NoiseOffsetWithMasterRegionFactor
    {
        public NoiseOffsetWithMasterRegionFactor(double aNoiseOffset, double aMasterRegionFactor)
        {
            this.NoiseOffset = aNoiseOffset;
            this.MasterRegionFactor = aMasterRegionFactor;
        }

        public double NoiseOffset { get; }

        public double MasterRegionFactor { get; }
    }
}
