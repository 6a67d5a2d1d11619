/*
 * Availability queries, one for each hardware component or measurement type, each returning a
 * plain bool synchronously. A caller can check one of these before using the matching interface,
 * such as IScanTable, IZStepper or ISingleSpectrum.
 */
namespace ElvoTra.COM
{
    public interface IWITecControlComponents
    {
        bool IsScanTableAvailable();
        bool IsSamplePositionerAvailable();
        bool IsZStepperAvailable();
        bool IsImageScanAvailable();
        bool IsSingleSpectrumAvailable();
        bool IsAutofocusAvailable();
        bool IsLargeAreaScanAvailable();
        bool IsLineScanAvailable();
        bool IsSlowTimeSeriesAvailable();
        bool IsAnalyzerSeriesAvailable();
        bool IsPolarizerSeriesAvailable();
        bool IsLaserPowerSeriesAvailable();
        bool IsFastTimeSeriesAvailable();
    }
}
