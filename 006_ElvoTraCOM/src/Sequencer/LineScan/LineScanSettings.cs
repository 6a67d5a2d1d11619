/*
 * Immutable bundle of everything a line scan writes: start and end points, sample count, distance
 * curve flag, scan mode and single spectrum settings. Nothing is validated here, so a null
 * SingleSpectrumSettings is accepted but fails once LineScan writes the settings.
 */
using ElvoTra.Base;
using ElvoTra.COM.Sequencer.SingleSpectrum;

namespace ElvoTra.COM.Sequencer.LineScan
{
    public class LineScanSettings
    {
        public LineScanSettings(RealPositionXYZ aStartPoint, RealPositionXYZ aEndPoint, int aNumberOfSamplePoints, bool aUseDistanceCurve, LineScanMode aLineScanMode, SingleSpectrumSettings aSettings)
        {
            StartPoint = aStartPoint;
            EndPoint = aEndPoint;
            NumberOfSamplePoints = aNumberOfSamplePoints;
            UseDistanceCurve = aUseDistanceCurve;
            LineScanMode = aLineScanMode;
            SingleSpectrumSettings = aSettings;
        }

        public RealPositionXYZ StartPoint { get; }
        public RealPositionXYZ EndPoint { get; }
        public int NumberOfSamplePoints { get; }
        public bool UseDistanceCurve { get; }

        public LineScanMode LineScanMode { get; }
        public SingleSpectrumSettings SingleSpectrumSettings { get; }
    }
}
