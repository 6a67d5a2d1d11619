using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using ElvoTra.SpectrographMath;

namespace ElvoTra.SpectrographService.Contracts
{
    /// <summary>
    /// The proxies of the dummy factory that the other half (Spectrograph_WCFProxyFactory.cs) does
    /// not create. Each call gives a new simulated spectrograph; none talks to hardware.
    /// </summary>
    public partial class Spectrograph_DummyFactory
    {
        /// <summary>
        /// Each call returns a new instance, so proxies share no state such as the current
        /// position. SpectrographNumber and ClientId are ignored.
        /// </summary>
        IActonSetup ISpectrographProxyFactory.CreateActonSetupProxy(int SpectrographNumber, Guid ClientId)
        {
            return new ActonSetup_DummyProxy();
        }

        ISpectrographCalibration ISpectrographProxyFactory.CreateSpectrographCalibrationProxy(int SpectrographNumber, Guid ClientId)
        {
            return new SpectrographCalibration_DummyProxy();
        }

        /// <summary>
        /// The calibration dummy also serves the info, move and certified-spectrum contracts.
        /// </summary>
        ISpectrographInfo ISpectrographProxyFactory.CreateSpectrographInfoProxy(int SpectrographNumber)
        {
            return new SpectrographCalibration_DummyProxy();
        }

        IMoveSpectrograph ISpectrographProxyFactory.CreateMoveSpectrographProxy(int SpectrographNumber, Guid ClientId)
        {
            return new SpectrographCalibration_DummyProxy();
        }

        ICertifiedSpectrum ISpectrographProxyFactory.CreateCertifiedSpectrumProxy(int SpectrographNumber, Guid ClientId)
        {
            return new SpectrographCalibration_DummyProxy();
        }
    }

    /// <summary>
    /// Simulated Acton spectrograph: the gratings and moves of the UHTS dummy; restart and
    /// grating-value writes complete at once.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ActonSetup_DummyProxy : UHTSSetup_DummyProxy, IActonSetup
    {
        async Task IActonSetup.RestartSpectrograph()
        {
            // This fixed wait of 500 ms stands in for the time a restart takes.
            await Task.Delay(500); // dummy
        }

        Task IActonSetup.WriteGratingValues(GratingNr gratingNumber, int aOffsetValue, int aGAdjustValue)
        {
            // It completes at once, and the values are not kept.
            return Task.FromResult(0);
        }
    }

    /// <summary>
    /// Simulated calibrated spectrograph: the gratings and moves of the UHTS dummy, with a linear
    /// dispersion of NmPerPixel over NrOfPixels pixels centred on the current center wavelength.
    /// It is never certified, so the spectra without shift equal the calibrated ones.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SpectrographCalibration_DummyProxy : UHTSSetup_DummyProxy, ISpectrographCalibration, ICertifiedSpectrum
    {
        /// <summary>
        /// With 1024 pixels at 0.05 nm each, a spectrum spans 51.2 nm.
        /// </summary>
        public const int NrOfPixels = 1024;
        public const double NmPerPixel = 0.05;

        /// <summary>
        /// This reads the current position synchronously by blocking on the task result.
        /// </summary>
        private GratingPosition currentPosition => ((ISpectrographInfo)this).GetCurrentPosition().Result;

        private static double[] polynomialFor(GratingPosition aPosition)
        {
            // NrOfPixels / 2 is integer division, giving 512, so the offset is center - 25.6 nm.
            // Example: a center of 550 nm gives [524.4, 0.05].
            return new[] { aPosition.SpectrographPosition.CenterWavelength.Value - NrOfPixels / 2 * NmPerPixel, NmPerPixel };
        }

        private static double pixelOf(Wavelength aWavelength, GratingPosition aPosition)
        {
            var polynomial = polynomialFor(aPosition);
            // This inverts the polynomial. Example: 550 nm with a center of 550 nm lies at pixel
            // 512.
            return (aWavelength.Value - polynomial[0]) / polynomial[1];
        }

        private static List<Wavelength> wavelengthsFor(GratingPosition aPosition)
        {
            var polynomial = polynomialFor(aPosition);
            // This covers pixels 0 to 1023. Example: a center of 550 nm gives 524.4 to 575.55 nm.
            return Enumerable.Range(0, NrOfPixels).Select(px => new Wavelength(polynomial[0] + px * polynomial[1])).ToList();
        }

        Task<GratingPosition> ISpectrographCalibration.GetGratingPosition_ForWavelengthAtPixel(Wavelength aWavelength, Grating aGrating, double aPixel)
        {
            // This picks the center so that aWavelength falls on aPixel. Example: 600 nm at pixel
            // 0 gives a center of 625.6 nm.
            var centerWavelength = new Wavelength(aWavelength.Value - (aPixel - NrOfPixels / 2) * NmPerPixel);
            return Task.FromResult(new GratingPosition(aGrating, new SpectrographPosition(centerWavelength)));
        }

        Task<double> ISpectrographCalibration.GetPixelOfWavelengthAtCurrentPosition(Wavelength aWavelength) => Task.FromResult(pixelOf(aWavelength, currentPosition));

        Task<List<Wavelength>> ISpectrographCalibration.GetPixelWavelengthsAtCurrentPosition() => Task.FromResult(wavelengthsFor(currentPosition));

        /// <summary>
        /// These are the same values as the async variant, as plain doubles.
        /// </summary>
        double[] ISpectrographCalibration.GetPixelWavelengthsAtCurrentPositionSync() => wavelengthsFor(currentPosition).Select(wl => wl.Value).ToArray();

        Task<double[]> ISpectrographCalibration.GetWavelengthPolynomialParametersAtCurrentPosition() => Task.FromResult(polynomialFor(currentPosition));

        Task<double> ISpectrographCalibration.GetPixelOfWavelengthForPosition(Wavelength aWavelength, GratingPosition aPosition) => Task.FromResult(pixelOf(aWavelength, aPosition));

        Task<List<Wavelength>> ISpectrographCalibration.GetPixelWavelengthsForPosition(GratingPosition aPosition) => Task.FromResult(wavelengthsFor(aPosition));

        Task<CalibrationRelevantParametersBase> ISpectrographCalibration.GetCalibrationRelevantParameters(Grating aGrating)
        {
            // aGrating is not used; the parameters always follow the current position.
            return Task.FromResult<CalibrationRelevantParametersBase>(new CalibrationRelevantParameters_FixedGrating(polynomialFor(currentPosition), NrOfPixels));
        }

        /// <summary>
        /// Nothing is loaded, so the calibration is only ever the fixed polynomial.
        /// </summary>
        Task ISpectrographCalibration.UpdateGratingCalibrationsFromCalibrationStore() => Task.FromResult(0);

        /// <summary>
        /// Certification is never possible, so Define and Delete have nothing to change.
        /// </summary>
        bool ICertifiedSpectrum.IsCertifiedSpectrumPossible() => false;

        void ICertifiedSpectrum.DefineCertifiedSpectrum(double aSpectralShift_nm, double aLaserWavelength, string additionalInfo)
        {
        }

        void ICertifiedSpectrum.DeleteCertification()
        {
        }

        /// <summary>
        /// There is no shift here, so this returns the calibrated wavelengths unchanged.
        /// </summary>
        double[] ICertifiedSpectrum.GetPixelWavelengths_WithoutSpectralShift() => ((ISpectrographCalibration)this).GetPixelWavelengthsAtCurrentPositionSync();

        double[] ICertifiedSpectrum.GetWavelengthPolynomialParameters_WithoutSpectralShift() => polynomialFor(currentPosition);
    }
}
