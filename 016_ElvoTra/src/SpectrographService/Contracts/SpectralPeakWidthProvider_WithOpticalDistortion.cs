/*
 * Computes how wide a spectral peak appears on the detector, in pixels, from its wavelength and
 * pixel position. The provider turns a table of per-wavelength distortion values into two cubic
 * splines once. For each query it combines the spline values at that wavelength with the pixel's
 * optical position into a defocus length, and from that a spot width, which the same converter
 * turns back into pixels. StaticServiceStrings maps spectrograph numbers 1 to 3 to service names
 * and builds a hardware ID for each configuration from its communication settings.
 */
using MathNet.Numerics.Interpolation;
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrumGeneration;

namespace ElvoTra.SpectrographService.Contracts
{
    public class SpectralPeakWidthProvider_WithOpticalDistortion : ISpectralPeakWidthProvider
    {
        /// <summary>
        /// Maps a pixel to an optical position in micrometres, and a width in micrometres back to
        /// pixels; each query uses it in both directions.
        /// </summary>
        readonly IOpticalRangeToPixelConversion PixelToDistanceConverter;
        /// <summary>
        /// Lower bound of the spot width in micrometres and the scale of the hyperbola below; at
        /// zero defocus the spot is exactly this wide. It must be non-zero, because with 0 the
        /// width formula yields NaN.
        /// </summary>
        readonly double MinimumSpotWidth_um;
        /// <summary>
        /// Optical position in micrometres on which the spherical parabola is centred.
        /// </summary>
        readonly double OpticalCenter_um;
        /// <summary>
        /// Constant length in micrometres added to every defocus value, shifting the whole curve.
        /// </summary>
        readonly double FocalPlaneOffset_um;
        readonly CubicSpline AverageDistanceSpline;
        readonly CubicSpline SphericalDistanceSpline;
        /// <summary>
        /// Distance from the optical center at which the spherical term has moved through its full
        /// spline value, from +swd/2 at the center to -swd/2 here.
        /// </summary>
        const double SphericalDistanceReference = 12000; // 12mm

        /// <summary>
        /// Preset with nine table entries from 404 to 826 nm, passed to the main constructor with
        /// its defaults: a 40 µm minimum spot, center 0 and no focal plane offset.
        /// </summary>
        public static SpectralPeakWidthProvider_WithOpticalDistortion UHTS300S_VIS_SpectralPeakWidthProvider(IOpticalRangeToPixelConversion aPixelToDistanceConverter)
        {
            var distortions = new SphericalDistortionAtWavelength[]
            {
                new SphericalDistortionAtWavelength(new Wavelength(404), 24.7, 9),
                new SphericalDistortionAtWavelength(new Wavelength(435), 5.0, 9),
                new SphericalDistortionAtWavelength(new Wavelength(491), -31.6, 10),
                new SphericalDistortionAtWavelength(new Wavelength(546), -36.4, 12),
                new SphericalDistortionAtWavelength(new Wavelength(576), -31.6, 10),

                new SphericalDistortionAtWavelength(new Wavelength(696), -5.0, 9.5),
                new SphericalDistortionAtWavelength(new Wavelength(738), 5.0, 9),
                new SphericalDistortionAtWavelength(new Wavelength(794), 33.0, 12),
                new SphericalDistortionAtWavelength(new Wavelength(826), 47.4, 20.0),
            };

            return new SpectralPeakWidthProvider_WithOpticalDistortion(aPixelToDistanceConverter, distortions);
        }

        /// <summary>
        /// Same construction with eleven entries from 546 to 1013 nm.
        /// </summary>
        public static SpectralPeakWidthProvider_WithOpticalDistortion UHTS400S_NIR_SpectralPeakWidthProvider(IOpticalRangeToPixelConversion aPixelToDistanceConverter)
        {
            var distortions = new SphericalDistortionAtWavelength[]
            {
                new SphericalDistortionAtWavelength(new Wavelength(546), 64, 10),
                new SphericalDistortionAtWavelength(new Wavelength(576), 43, 10),

                new SphericalDistortionAtWavelength(new Wavelength(696), -25, 10.0),
                new SphericalDistortionAtWavelength(new Wavelength(738), -15, 10.0),
                new SphericalDistortionAtWavelength(new Wavelength(763), -5, 10.0),
                new SphericalDistortionAtWavelength(new Wavelength(794), +5, 10.0),
                new SphericalDistortionAtWavelength(new Wavelength(826), +15, 10.0),
                new SphericalDistortionAtWavelength(new Wavelength(852), +25, 10.0),
                new SphericalDistortionAtWavelength(new Wavelength(912), +30, 10.0),
                new SphericalDistortionAtWavelength(new Wavelength(965), +38, 10.0),
                new SphericalDistortionAtWavelength(new Wavelength(1013), +47, 10.0),
            };

            return new SpectralPeakWidthProvider_WithOpticalDistortion(aPixelToDistanceConverter, distortions);
        }


        public SpectralPeakWidthProvider_WithOpticalDistortion(IOpticalRangeToPixelConversion aPixelToDistanceConverter, IEnumerable<SphericalDistortionAtWavelength> distortions, double minimumSpotWidth = 40, double aOpticalCenter = 0, double aFocalPlaneOffset = 0)
        {
            if (aPixelToDistanceConverter == null)
                throw new ArgumentNullException("aPixelToDistanceConverter");

            // Count() enumerates the sequence here and the three Select calls enumerate it again,
            // so a lazily built sequence must yield the same items each time.
            if (distortions == null || distortions.Count() == 0)
                throw new ArgumentException("Distortions must be specified");


            PixelToDistanceConverter = aPixelToDistanceConverter;
            MinimumSpotWidth_um = minimumSpotWidth;
            OpticalCenter_um = aOpticalCenter;
            FocalPlaneOffset_um = aFocalPlaneOffset;

            // The three arrays come from the same sequence in the same order, so index i in each
            // belongs to one table entry.
            var calibrationWavelengths_nm = distortions.Select(d => d.WL.Value).ToArray();
            var averageDistance_um = distortions.Select(d => d.AverageDistance).ToArray();
            var sphericalCurvatureRange_um = distortions.Select(d => d.SphericalDistanceRange).ToArray();

            // The clamped boundaries give both ends a slope of zero, so the curves run flat into
            // the first and last table entries. Wavelengths outside the table are extrapolated by
            // the end polynomials.
            AverageDistanceSpline = CubicSpline.InterpolateBoundaries(calibrationWavelengths_nm, averageDistance_um,
                                                                        SplineBoundaryCondition.FirstDerivative, 0,
                                                                        SplineBoundaryCondition.FirstDerivative, 0);
            SphericalDistanceSpline = CubicSpline.InterpolateBoundaries(calibrationWavelengths_nm, sphericalCurvatureRange_um,
                                                                        SplineBoundaryCondition.FirstDerivative, 0,
                                                                        SplineBoundaryCondition.FirstDerivative, 0);
        }

        /// <summary>
        /// Implemented explicitly, so it can be called only through an ISpectralPeakWidthProvider
        /// reference.
        /// </summary>
        SpectralPeakWidth ISpectralPeakWidthProvider.GetPeakWidth_Pixels_For_WavelengthAtPixel(Wavelength aWavelength, double aPixel)
        {

            // Both splines are evaluated at the wavelength itself, which relies on Wavelength
            // converting implicitly to the double that Interpolate takes.
            var swd = SphericalDistanceSpline.Interpolate(aWavelength);
            var averageDistance = AverageDistanceSpline.Interpolate(aWavelength);
            var distanceFromCenter = PixelToDistanceConverter.PixelToOpticalPosition_um(aPixel);

            // The spherical term is a parabola in the distance from OpticalCenter_um. It is +swd/2
            // at the center and swd/2 - swd = -swd/2 at 12000 µm away, so across that span it
            // changes by exactly the spline value swd.
            var deltaOpticalLength = -1 * (Math.Pow(distanceFromCenter - OpticalCenter_um, 2)) * swd / Math.Pow(SphericalDistanceReference, 2) + swd / 2.0;
            // Average distance and focal plane offset shift the parabola as a whole. For example,
            // with swd 12, average -36.4 and offset 0 on center, the length is 6 - 36.4 = -30.4
            // µm.
            deltaOpticalLength += averageDistance + FocalPlaneOffset_um;

            // The width is min * sqrt((d/min)^2 + 1): it equals the minimum at d = 0, approaches
            // |d| for large defocus and ignores the sign of d. With d = -30.4 and min 40, it is 40
            // * sqrt(0.5776 + 1) ≈ 50.2 µm.
            var spotWidth_um = MinimumSpotWidth_um * Math.Sqrt(Math.Pow((deltaOpticalLength) / MinimumSpotWidth_um, 2) + 1);  // Hyperboli to avoid abrupt changes in spot size

            // Converts the micrometre width back to pixels with the same converter that supplied
            // the position.
            return new SpectralPeakWidth(PixelToDistanceConverter.OpticalWidth_umToPixels(spotWidth_um));
        }
    }

    /// <summary>
    /// Names, keys and labels for the spectrograph services, plus the helpers that build service
    /// names and hardware IDs from them.
    /// </summary>
    public static class StaticServiceStrings
    {
        public const string SpectrographServiceClassDescription = "Spectrographs";
        public const string SpectrographService1Name = "Spectrograph1";
        public const string SpectrographService2Name = "Spectrograph2";
        public const string SpectrographService3Name = "Spectrograph3";
        /// <summary>
        /// Maps 1, 2 and 3 to the three service names; any other number, including 0, throws a
        /// plain Exception.
        /// </summary>
        public static string SpectrographServiceName(int aNr)
        {
            switch (aNr)
            {
                case 1:     return SpectrographService1Name;
                case 2:     return SpectrographService2Name;
                case 3:     return SpectrographService3Name;
                            default:
                throw new Exception("Only Spectrograph Numbers 1-3");
            }
        }

        /// <summary>
        /// Extension method that joins the service name for config.SpectrographNumber and an ID
        /// from the communication settings with an underscore, e.g. "Spectrograph2_Acton_COM3" for
        /// Acton settings on port 3. The left operand is evaluated first, so a number outside 1 to
        /// 3 throws before the settings are read.
        /// </summary>
        public static string GetUniqeHWIDFromSpectrographConfig(this Configuration.SpectrographConfiguration config)
        {
            // Chooses the cast by Protocol, not by runtime type, so each protocol value must
            // arrive in its matching settings class or the cast throws InvalidCastException.
            Func<Configuration.HardwareCommunicationSettingsBase, string> GetUniqeIDOfCommunicationSettings = (hwCommSettings) => 
            {
                switch (hwCommSettings.Protocol)
                {
                    // Settings with Protocol None are read as FixedGratingSettings, whose
                    // constructors keep Protocol at None; the ID part is the bare Identifier.
                    case Configuration.HardwareCommunicationSettingsBase.CommunicationProtocol.None:
                        var fixedGratingSettings = (Configuration.FixedGratingSettings)hwCommSettings;
                        return (fixedGratingSettings.Identifier);

                    case Configuration.HardwareCommunicationSettingsBase.CommunicationProtocol.Acton:
                        var actonSettings = (Configuration.PCCOMPortSettings)hwCommSettings;
                        return string.Format("Acton_COM{0}",actonSettings.PortNumber);

                    // UHTS can come from two classes, so this case tests the runtime type: chain
                    // settings give e.g. "UHTS_Ch3_Adr144" and serial-port settings give
                    // "UHTS_COM4".
                    case Configuration.HardwareCommunicationSettingsBase.CommunicationProtocol.UHTS:
                        if (hwCommSettings is Configuration.alphaControlChainSettings)
                        {
                            var uhtsSettings = (Configuration.alphaControlChainSettings)hwCommSettings;
                            return string.Format("UHTS_Ch{0}_Adr{1}", uhtsSettings.ControllerChain.ChainNumber, uhtsSettings.ChainAddress.ChainAddress);
                        }
                        else if (hwCommSettings is Configuration.PCCOMPortSettings)
                        {
                            // PCCOMPortChainSettings derives from PCCOMPortSettings and lands
                            // here, so its ChainAddress is not part of the ID.
                            var uhtsSettings = (Configuration.PCCOMPortSettings)hwCommSettings;
                            return string.Format("UHTS_COM{0}", uhtsSettings.PortNumber);
                        }
                        else
                        {
                            throw new Exception("unexpected Hardware Communication Settings");
                        }

                    // The dummy settings' Identifier is used as it stands, as in the fixed-grating
                    // case.
                    case Configuration.HardwareCommunicationSettingsBase.CommunicationProtocol.UHTSDummy:
                        var uhtsDummySettings = (Configuration.UHTSSimulationDummySettings)hwCommSettings;
                        return (uhtsDummySettings.Identifier);

                    // Any protocol value not named above, such as an integer cast to the enum,
                    // throws.
                    default:
                        throw new Exception("unexpected HW-Protocol");
                }
            };

            return SpectrographServiceName(config.SpectrographNumber) + "_" + GetUniqeIDOfCommunicationSettings(config.CommunicationSettings);
        }

        /// <summary>
        /// Key and display strings; the hardware-ID builder above uses its own format literals, not
        /// these values.
        /// </summary>
        public const string SpectrographHardwareProtocol = "HardwareProtocol";
        public const string HardwareProtocolActon = "Acton";
        public const string HardwareProtocolUHTS = "UHTS";
        public const string HardwareProtocolFixedGrating = "Fixed Grating";
        public const string HardwareProtocolUHTSDummy = "UHTS Dummy";
        public const string SerialNumber = "SerialNumber";
        public const string Gratings = "Gratings";
        public const string CurrentPositionShort = "CurrentPositionShort";
        public const string CurrentPosition = "CurrentPosition";
        public const string CalibrationDate = "Calibration Date";
        public const string NotCalibratedState = "not calibrated";
    }
}
