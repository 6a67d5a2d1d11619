/*
 * Immutable positional record grouping the laser power series options; two instances are equal
 * only when all eight parameters match.
 */
namespace ElvoTra.COM.Sequencer.LaserPowerSeries
{
    public record LaserPowerSeriesSettings(int NumberOfValues, float StartLaserPower, float StopLaserPower, bool IsForwardAndBackward, bool IsKeepDoseConstant, int Accumulations, float IntegrationTime, bool UseSettings);
}
