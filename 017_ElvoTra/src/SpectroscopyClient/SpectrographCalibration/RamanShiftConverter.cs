/*
 * Converts a calibration group of Raman lines into one whose lines carry absolute wavelengths for
 * a given laser wavelength. Every other field of each line, and the group's name, type and
 * grooves, are copied unchanged. Without a laser wavelength it shows an error dialog and cancels
 * by throwing OperationCanceledException.
 */
using System;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
    internal static class RamanShiftConverter
    {
        public static CalibrationGroup Convert(CalibrationGroup aCalibGroup, double? aLaserWavelength)
        {
            if (!aLaserWavelength.HasValue)
            {
                DialogHelper.ShowError("Laser Wavelength is needed for calibration with Raman Peaks.\nPlease enter the exact Laser Wavelength or start the calibration\nfrom the ElvoTra Control Video Window, after a laser was selected.", "ElvoTra Error");
                throw new OperationCanceledException();
            }

            // Cast throws InvalidCastException if any line in the group is not an
            // EmissionLineInfoFixedRaman.
            var ramanLines = aCalibGroup.LineInfos.Cast<EmissionLineInfoFixedRaman>().Select(x =>
            {
                var rShift = x.RamanShift;
                // The shift is taken in inverse centimetres, and 1e7 converts it to inverse
                // nanometres. For example, a 532 nm laser and a 1000 shift give 1/(0.0018797 −
                // 0.0001) ≈ 561.9 nm.
                var nmValue = 1d / (1d / aLaserWavelength.Value - rShift / 1e7);
                return new EmissionLineInfoFixedRaman(
                    x.EmissionLineID,
                    new Wavelength(nmValue),
                    x.SearchRangeNM,
                    x.UseForCalibration,
                    x.UseForVerification,
                    x.PixelPosition,
                    x.PixelRange,
                    x.RamanShift,
                    x.SignalStrength);
            }).ToList();
            return new CalibrationGroup(aCalibGroup.GroupName, aCalibGroup.SpectrographType, aCalibGroup.GratingGrooves, ramanLines);
        }
    }
}
