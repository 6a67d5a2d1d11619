namespace ElvoTra.SpectrographService.Contracts.Calibration
{
}
