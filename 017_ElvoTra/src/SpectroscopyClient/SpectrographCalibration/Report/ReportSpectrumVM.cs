/*
 * Pairs one calibration spectrum config with the caption and multi-line info text that
 * GratingReport builds for the report list.
 */
using ElvoTra.Base;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration.Report
{
    class ReportSpectrumVM : VMBase
    {
        public readonly CalibrationSpectrumConfig Config;

        public string Caption { get; set; } = "";
        public ReportSpectrumVM(CalibrationSpectrumConfig aConfig)
        {
            Config = aConfig;
        }

        public string InfoString { get; set; }
    }
}
