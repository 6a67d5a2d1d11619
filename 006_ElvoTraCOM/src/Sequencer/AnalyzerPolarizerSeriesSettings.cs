namespace ElvoTra.COM.Sequencer
{
    /// <summary>
    /// Settings for the lambda four motors, for an analyzer polarizer series
    /// </summary>
    public record AnalyzerPolarizerSeriesSettings(
        bool UseIsAnalyserCoupled,
        bool IsAnalyserCoupled,
        bool UseAnalyzerAngle,
        float AnalyserAngle,
        bool UseIsSynchronizeAnalyserPolarizer,
        bool IsSynchronizeAnalyzerPolarizer,
        bool UseSynchronizationAngle,
        float SynchronizationAngle,
        bool UsePolarizerAngle,
        float PolarizerAngle,
        bool UseLambdaFourMode,
        int LambdaFourMode);
}
