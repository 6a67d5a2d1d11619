/*
 * Lists the jobs a mode entry can serve, as spelled in the table's task columns.
 */
namespace ElvoTra.CCDService.Contracts.Configuration {
    public enum CCDTask {
        Image,
        CalibrationSpectrum,
        ContinuousSpectrum,
        SingleSpectrum,
        IntensityCalibration,
        AutoAdjust,
        CertifySpectrum
    }
}
