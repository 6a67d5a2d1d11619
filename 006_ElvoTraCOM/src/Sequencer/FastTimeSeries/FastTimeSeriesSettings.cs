/*
 * Immutable record holding fast time series options (use flag, measurement count, integration
 * time), compared by value across its three parameters.
 */
namespace ElvoTra.COM.Sequencer.FastTimeSeries
{
    public record FastTimeSeriesSettings(bool UseSettings, int AmountOfMeasurements, float IntegrationTime);
}
