/*
 * Acquires several spectra from a CCD at a given integration time for calibration, optionally
 * subtracts a background per pixel, and accumulates them into one spectrum. The spectrum is tagged
 * with the integration time the acquisition reported. The one method checks its arguments and
 * takes the client's calibration-task settings with the requested time. It then hands acquisition
 * to an acquisition strategy, converts each result to floats, subtracts the background and calls
 * the accumulation strategy.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.CCDService.Contracts.Configuration;
using ElvoTra.SpectrumEvaluation;
using System.Linq;
using Enumerable = System.Linq.Enumerable;

namespace ElvoTra.SpectroscopyClient
{
    /// <summary>
    /// Helper class to acquire a spectrum with optimal integration time from the CCD for wavelength-calibration.
    /// This connects several methods of the other helper functions to provide an easy to use function for performing the full
    /// algorithm for automatically determing the integration time.
    /// </summary>
    public class GetSpectrumForCalibrationFromCCDClient
    {
        private readonly CCDClient CcdClient;

        public GetSpectrumForCalibrationFromCCDClient(CCDClient aCCDClient)
        {
            CcdClient = aCCDClient;
        }

        public async Task<SpectrumWithIntegrationTime> GetSpectrumWithTime(TimeSpan aIntegrationTime, int nrOfSpectraToAccumulate, ISpectrumAccumulationStrategy accumulationStrategy, CancellationToken cancelToken, IEnumerable<float> BackgroundSpectrumOrNull)
        {
            if (nrOfSpectraToAccumulate < 1)
                throw new ArgumentException("Must be >= 1", nameof(nrOfSpectraToAccumulate));

            // The background length must equal the sensor pixel width so that Zip below pairs
            // every pixel; on a mismatch the sequence is enumerated twice more to build the
            // message.
            if (BackgroundSpectrumOrNull != null && BackgroundSpectrumOrNull.Count() != CcdClient.SensorInfo.PixelsX)
                throw new ArgumentException(string.Format("Amount of pixels for Background Spectrum ({0}) must fit CCD Chip Size ({1})", BackgroundSpectrumOrNull.Count(), CcdClient.SensorInfo.PixelsX));
                        
            var spectraSettings = CcdClient.GetSettingsForTask(CCDTask.CalibrationSpectrum).WithIntegrationTime(aIntegrationTime);

            // Acquires nrOfSpectraToAccumulate spectra with the adjusted settings, passing the
            // cancel token through.
            var dataAndSettings = await DataAcquisitionStrategy_StartStopDAQ_AcquireFirstElements.
                    AcquireElements(CcdClient, spectraSettings, nrOfSpectraToAccumulate, cancelToken, null);

            // Each CCD data item becomes one float array with one value per pixel.
            var acquiredSpectra = dataAndSettings.SpectralData.Data.Select(ccdData => ccdData.SpectralDataPoints.Select(value => (float)value).ToArray()).ToList();
            if (BackgroundSpectrumOrNull != null)
                acquiredSpectra = acquiredSpectra.Select(spectrumArray => spectrumArray.Zip(BackgroundSpectrumOrNull, (origVal, bgVal) => origVal - bgVal).ToArray()).ToList();

            var spectrum = accumulationStrategy.AccumulateSpectrum(acquiredSpectra);

            // The returned time is read from the acquisition settings rather than taken from
            // aIntegrationTime. Single throws if that key is missing or repeated, and the value is
            // parsed with ParseFloatInvariant as seconds.
            var integrationTime = dataAndSettings.AcquisitionSettings.Single(setting => setting.Key == CCDService.Contracts.AcquisitionSettingProtocolKey.IntegrationTimeInSeonds).SettingValue.ParseFloatInvariant();

            return spectrum.ToSpectrumWithIntegrationTime(TimeSpan.FromSeconds(integrationTime));
        }
    }
}
