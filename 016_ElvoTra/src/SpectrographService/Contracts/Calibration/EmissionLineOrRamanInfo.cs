/*
 * Records describing calibration references, either emission lines by wavelength or Raman peaks by
 * shift, each sharing an ID.
 */
namespace ElvoTra.SpectrographService.Contracts.Calibration;

internal abstract record EmissionLineOrRamanInfo(string ID);

internal record EmissionInfo(string ID, double WavelengthNM, double SearchRangeNM) : EmissionLineOrRamanInfo(ID);

internal record RamanInfo(string ID, double RamanShift, double SignalStrength) : EmissionLineOrRamanInfo(ID);
